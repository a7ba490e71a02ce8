/*
 * Represents one daily quest as an ordered chain of goals that are completed one at a time. Built
 * from a prototype, it copies that prototype's goals. Built from null, it uses a fixed dynamic
 * prototype and draws random book-rewarding goals whose rewards add up to a budget constant. Check
 * moves progress on the current goal only, advances when it is ready, and raises the static
 * Changed, GoalCompleted and QuestCompleted events and the per-instance Refresh event. The
 * prototype itself is not serialized and is looked up again by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor;
using PelnoLor.Prototype;
using NonPlayerCharacter;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Quests
{
    [ Serializable ]
    public class QuestData
    {
        [ SerializeField ]
        private string                  prototypeId;

        [ NonSerialized ]
        private Quest                   prototype;

        [ SerializeField ]
        private bool                    completed;

        [ SerializeField ]
        private int                     currentIndex;

        [SerializeField] 
        private Price                   reward;

        [ SerializeField ]
        private QuestGoalData[]         goals;

        /// <summary>
        /// Shared by all instances; maps condition names to the player level they need, and -1
        /// forbids a condition for dynamic goals at any level.
        /// </summary>
        [ NonSerialized ]
        private static Dictionary< string, int > questGoalUnlockLevels;

        public static event QuestDataCallback Changed;
        public static event QuestDataCallback GoalCompleted;
        public static event QuestDataCallback QuestCompleted;
        public event QuestDataCallback Refresh;

        public QuestData( Quest prototype )
        {
            if( questGoalUnlockLevels == null )
            {
                questGoalUnlockLevels = new Dictionary< string, int >
                {
                    { "DoctorsTrain", 7 },
                    { "diseaseObserved", 10 },
                    { "diseaseDiagnosed", -1 }
                };
            }

            // Null selects the dynamic daily quest. Goals are drawn by LoadBookGoals and then
            // handed to the shared prototype through SetDynamicGoals.
            if( prototype == null )
            {
                // Today we set a special quest daily quest, so we can tune it

                List< Quest > quests = Prototypes.Instance.All.OfType< Quest >()
                                                          .ToList();
                this.prototype = quests.Where( q => q.Id == "dailyquest_dynamicquest_0_default")
                                       .FirstOrDefault();

                this.prototypeId = this.prototype.Id;

                LoadBookGoals();

                List< QuestGoal > dynamicGoals = new List< QuestGoal >();

                foreach( QuestGoalData data in goals )
                {
                    dynamicGoals.Add( data.Prototype );
                }

                reward = new Price( GameUtility.FindCurrency( this.prototype.RewardType ), this.prototype.RewardAmount, true);

                this.prototype.SetDynamicGoals( dynamicGoals.ToArray() );
            }
            else
            {
                this.prototype   = prototype;
                this.prototypeId = prototype.Id;
                this.reward = new Price(GameUtility.FindCurrency(this.prototype.RewardType), this.prototype.RewardAmount, true);
                LoadGoals();
            }
        }

        public Quest Prototype
        {
            get
            {
                if( prototype == null )
                {
                    prototype = Prototypes.Instance.Get< Quest >( prototypeId );
                }
                return prototype;
            }
        }

        public bool IsCompleted
        {
            get { return completed; }
        }

        /// <summary>
        /// Indexes the goal array directly, so an empty goal array throws here.
        /// </summary>
        public QuestGoalData Current
        {
            get { return goals[ currentIndex ]; }
        }

        public Price Reward
        {
            get { return reward; }
        }

        public int Step
        {
            get { return currentIndex; }
        }

        /// <summary>
        /// Chooses book-rewarding goal prototypes: at most one five-book goal, then goals worth
        /// under five books until the budget is spent. Table conditions are forbidden when their
        /// level is not reached or marked -1. DoctorsTrain is also forbidden when the player has no
        /// books, and roomBuild when nothing is currently buildable.
        /// </summary>
        private void LoadBookGoals()
        {
            //                                                 ↓↓↓↓ all Book quests filtered ↓↓↓
            IEnumerable< QuestGoal > bookQuestsSequence = Prototypes.Instance.All.OfType< QuestGoal >()
                                                                                  .Where( d => d.RewardType == "Books" )
                                                                                  .Distinct();

            List< QuestGoal > bookQuestLowValues = new List< QuestGoal >();

            // get all the quests for 1, 2, 3 or 4 books
            bookQuestLowValues = bookQuestsSequence.Where( d => d.RewardAmount < 5 )
                                                   .ToList();

            var forbidden = new List< string >();

            foreach( KeyValuePair< string, int > pair in questGoalUnlockLevels )
            {
                if( pair.Value == -1 )
                {
                    forbidden.Add( pair.Key );
                    continue;
                }

                if( (int)GameController.Instance.Player.Level < pair.Value )
                {
                    forbidden.Add( pair.Key );
                    continue;
                }
            }

            if( !forbidden.Contains( "DoctorsTrain" ) && GameController.Instance.Player.Get( Currencies.Books ) < 1 )
            {
                forbidden.Add( "DoctorsTrain" );
            }

            if( !Prototypes.Instance.GetCurrentlyBuildable() )
            {
                forbidden.Add( "roomBuild" );
            }

            // get all the quests for 5 books
            List< QuestGoal > bookQuestHighValues = new List< QuestGoal >();

            bookQuestHighValues = bookQuestsSequence.Where( d => d.RewardAmount == 5 )
                                                    .ToList();

            // Without any five-book goal, the method returns before goals is assigned.
            if( bookQuestHighValues.Count == 0 ) return;

            int totalBookCount       = 0;
            // Target total of books across all chosen goals.
            int bookBudget           = (int)PelnoLor.Prototype.Constants.Instance.Get( "DailyQuestBookReward" );

            List< QuestGoalData > chosenQuest = new List< QuestGoalData >();

            QuestGoal chosenHighValueQuest     = null;

            // Half the time a five-book goal is attempted. Of those attempts, one in ten chooses
            // DoctorsHire, which is not checked against the forbidden list, and the rest pick
            // randomly among allowed goals other than hiring. For example, rolls of 0.3 then 0.05
            // choose DoctorsHire.
            if ( Random.Range( 0f, 1f ) < 0.5f )
            {

                if ( Random.Range( 0f, 1f ) < 0.1f )
                {
                    chosenHighValueQuest = bookQuestHighValues.Where( d => d.Condition == "DoctorsHire" )
                                                                .FirstOrDefault();
                }
                else if(bookQuestHighValues.Where( d => d.Condition != "DoctorsHire" && !forbidden.Contains(d.Condition)).FirstOrDefault() != null)
                {
                    chosenHighValueQuest = bookQuestHighValues.Where( d => d.Condition != "DoctorsHire" && !forbidden.Contains(d.Condition) )
                                                                .Random();
                }
            }

            if( chosenHighValueQuest != null )
            {
                // The five-book reward is taken out of the budget up front, so low goals only fill
                // the remainder; a budget of 10 would leave 5.
                bookBudget -= chosenHighValueQuest.RewardAmount;
            }

            int failCount = 0;
            string lastFoundCondition = string.Empty;
            // Each pass picks a random low goal that fits the remaining difference. With 5 left, a
            // 3-book goal and then a 2-book goal reach the budget exactly. With 1 left and no
            // allowed 1-book goal, the loop ends.
            while( totalBookCount < bookBudget )
            {
                int difference = bookBudget - totalBookCount;
               
                if (bookQuestLowValues.Where(d => d.RewardAmount <= difference && !forbidden.Contains(d.Condition)).FirstOrDefault() != null)
                {
						QuestGoal quest = null;
                    quest = bookQuestLowValues.Where( d => d.RewardAmount <= difference && !forbidden.Contains(d.Condition))
                                                          .Random();

                    // A null pick is retried twice, and a third null ends the loop.
                    if( quest == null )
                    {
                        failCount++;
                        if( failCount < 3 )
                        {
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }

                    chosenQuest.Add( new QuestGoalData( quest ) );

                    totalBookCount += quest.RewardAmount;

                    // Only the most recent pick's condition stays forbidden, so two consecutive
                    // goals never share a condition, though earlier ones may return.
                    if (forbidden.Contains(lastFoundCondition))
                    {
                        forbidden.Remove(lastFoundCondition);
                    }

                    lastFoundCondition = quest.Condition;
                    forbidden.Add( lastFoundCondition );


                    // Removing the pick keeps the same prototype from being chosen twice.
                    bookQuestLowValues.Remove( quest );

                    if( bookQuestLowValues.Count == 0 )
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }

            // The five-book goal is appended last, making it the final step of the chain.
            if( chosenHighValueQuest != null )
            {
                chosenQuest.Add( new QuestGoalData( chosenHighValueQuest ) );
                totalBookCount += chosenHighValueQuest.RewardAmount;
            }

            goals = chosenQuest.ToArray();
        }

        /// <summary>
        /// Copies the prototype's goals in order and skips null entries.
        /// </summary>
        private void LoadGoals()
        {
            List< QuestGoalData > _goals = new List< QuestGoalData >();

            foreach( QuestGoal goal in Prototype.Goals )
            {
                if( goal == null )
                {
                    continue;
                }
                _goals.Add( new QuestGoalData( goal ) );
            }

            goals = _goals.ToArray();
        }

        public QuestGoalData GetGoal( int i )
        {
            return goals[ i ];
        }

        /// <summary>
        /// Only the current goal reacts, and other conditions are ignored. When that goal becomes
        /// ready, GoalCompleted fires and the index advances, or on the last goal the quest is
        /// marked completed and QuestCompleted fires. Amount beyond what the goal needs is dropped
        /// by the clamp in Add, not carried to the next goal.
        /// </summary>
        public void Check( string condition, int amount = 1 )
        {
            if ( String.IsNullOrEmpty(condition) )
            {
                return;
            }

            if (condition.Equals(Current.Prototype.Condition))
            {
                Current.Add(amount);

                if (Current.IsReady)
                {
                    if (currentIndex < goals.Length - 1)
                    {
                        if (GoalCompleted != null)
                        {
                            GoalCompleted(this, Current);
                        }

                        ++currentIndex;
                    }
                    else
                    {
                        // Later matching checks on a completed quest raise no second completion
                        // event but still reach Refresh.
                        if (!completed)
                        {
                            completed = true;
                            if ( QuestCompleted != null )
                            {
                                QuestCompleted( this, Current );
                            }
                        }
                    }
                }
                else
                {
                    // Raised only for progress that leaves the goal unfinished.
                    if ( Changed != null )
                    {
                        Changed( this, Current );
                    }
                }

                if ( Refresh != null )
                {
                    Refresh( this, Current );
                }
            }
        }

        public delegate void QuestDataCallback( QuestData trigger, QuestGoalData goal );
    }
}

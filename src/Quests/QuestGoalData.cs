/*
 * Tracks progress on a single quest goal: the goal prototype id, the amount gathered so far and
 * the reward. The prototype reference is not serialized and is fetched by id on first use after
 * loading.
 */
using System;
using UnityEngine;
using PelnoLor;
using PelnoLor.Prototype;

namespace Quests
{
    [ Serializable ]
    public class QuestGoalData
    {
        [ SerializeField ]
        private string                  prototypeId;

        [ NonSerialized ]
        private QuestGoal               prototype;

        [ SerializeField ]
        private int                     currentAmount;

        [SerializeField] 
        private Price                   reward;

        public QuestGoalData( QuestGoal prototype )
        {
            if ( prototype == null )
            {
                throw new ArgumentNullException( "prototype" );
            }

            this.prototype   = prototype;
            prototypeId      = prototype.Id;
            // The reward is at least 1, so a prototype amount of zero or less still pays one unit.
            reward           = new Price(GameUtility.FindCurrency(prototype.RewardType), Math.Max(1, prototype.RewardAmount), true);
            currentAmount    = 0;
        }

        public QuestGoal Prototype
        {
            get
            {
                if ( prototype == null )
                {
                    prototype = Prototypes.Instance.Get< QuestGoal >( prototypeId );
                }

                return prototype;
            }
        }

        public bool IsReady
        {
            // Ready as soon as the amount reaches the required amount, which the clamp in Add
            // never exceeds.
            get { return Amount >= Prototype.RequiredAmount; }
        }

        public int Amount
        {
            get { return currentAmount; }
        }

        public Price Reward
        {
            get { return reward; }
        }

        public void Add( int amount )
        {
            // Clamped to 0 through RequiredAmount, so negative amounts lower progress and any
            // excess is dropped. For example, with 5 required and 4 done, adding 3 gives 5.
            currentAmount = Mathf.Clamp( currentAmount + amount, 0, Prototype.RequiredAmount );
        }
    }
}

/*
 * Keeps the player's daily quests in a single lazily created instance, persisted as JSON under the
 * "QuestInformation" key. Load restores the container and reset dates, detects whether a day
 * boundary passed while the player was away, and redraws quests when needed. Check forwards game
 * conditions to every quest and saves at once. Refresh, called after Unload, draws a fresh set and
 * moves the reset dates to today and tomorrow. Saving is skipped until loaded and whenever IsSaved
 * shows nothing changed.
 */
using System;
using System.Linq;
using UnityEngine;
using PelnoLor;
using PelnoLor.Core;
using CodeStage.AntiCheat.ObscuredTypes;
using PelnoLor.Prototype;

namespace Quests
{
    [ Serializable ]
    public class QuestController : ILoadable, ISaveable
    {
        /// <summary>
        /// Created on first access of Instance; the constructor is private.
        /// </summary>
        private static QuestController unique;

        [ SerializeField ]
        private QuestContainer container;

        /// <summary>
        /// Reset dates are written with DateTime.ToString and read back with DateTime.Parse.
        /// </summary>
        [ SerializeField ]
        private ObscuredString lastReset;

        [ SerializeField ]
        private ObscuredString nextReset;

        public event QuestCallback RefreshedAfterLoad;

        public event QuestCallback Refreshed;

        private QuestController()
        {
            if ( container == null )
            {
                container = new QuestContainer();
            }
        }

        public static QuestController Instance
        {
            get
            {
                if ( unique == null )
                {
                    unique = new QuestController();
                }
                return unique;
            }
        }

        public bool IsLoaded
        {
            get;
            private set;
        }

        public bool IsSaved
        {
            get;
            set;
        }

        /// <summary>
        /// True once the local date reaches the stored next reset. With the reset stored as
        /// tomorrow, it turns true right after local midnight.
        /// </summary>
        public bool NeedsRefresh
        {
            get { return DateTime.Compare( DateTime.Today, Instance.NextReset ) >= 0; }
        }

        public DateTime NextReset
        {
            get { return DateTime.Parse( nextReset ); }
        }

        /// <summary>
        /// Sends exactly the amount the current goal still lacks, so that goal becomes ready.
        /// Because it goes through Check, other quests whose current goal shares the condition
        /// advance too.
        /// </summary>
        internal void FinishForTest( int index )
        {
            QuestData quest = GetQuests()[ index ];
            Check( quest.Current.Prototype.Condition, quest.Current.Prototype.RequiredAmount - quest.Current.Amount );
        }

        /// <summary>
        /// Loads on demand so a condition raised before Load still counts. It then marks the state
        /// dirty and saves right away.
        /// </summary>
        public void Check( string condition, int amount = 1 )
        {
            if ( !IsLoaded )
            {
                Load();
            }

            foreach ( QuestData quest in container.All )
            {
                quest.Check( condition, amount );
            }

            IsSaved = false;
            Save();
        }

        /// <summary>
        /// Callers clear IsLoaded first, as the tick loop does with Unload, because RefreshQuests
        /// does nothing while loaded. The new state is only marked unsaved here, not written.
        /// </summary>
        public void Refresh()
        {
            RefreshQuests();
            lastReset       = GetCurrentDayLocal().ToString();
            nextReset       = GetNextDayLocal().ToString();
            IsSaved         = false;

            if ( Refreshed != null )
            {
                Refreshed( this, new QuestEventArgs( container.All.ToArray() ) );
            }
        }

        public void Unload()
        {
            IsLoaded = false;
        }

        /// <summary>
        /// Fills three slots. Slots 0 and 1 get level-based quests, and slot 2 gets a QuestData
        /// built from null, which becomes the dynamic book quest. It also zeroes the stored daily
        /// pin counter.
        /// </summary>
        private void RefreshQuests()
        {
            if ( IsLoaded )
            {
                return;
            }
            container.Clear();
            var level = (int)GameController.Instance.Player.Level;
            for ( int slot = 0; slot < 3; ++slot )
            {
                if ( slot < 2 )
                {
                    container.Add( new QuestData( Prototypes.Instance.FindQuestForSlot( level, slot ) ) );
                }
                else
                {
                    container.Add( new QuestData( null ) );
                }
            }

            SaveHandler.Module.Set( "DailyPowerPins", 0 );
            IsSaved = false;
        }

        public QuestData[] GetQuests()
        {
            if ( container.Count == 0 )
            {
                RefreshQuests();
            }
            return container.All.ToArray();
        }

        public void Load()
        {
            if ( IsLoaded )
            {
                return;
            }

            // An empty string means nothing was saved yet, so a new container is made and the last
            // reset is set to today.
            var data = SaveHandler.Module.Get( "QuestInformation", String.Empty );

            if ( !String.IsNullOrEmpty( data ) )
            {
                JsonUtility.FromJsonOverwrite( data, this );
            }
            else
            {
                container    = new QuestContainer();
                lastReset    = GetCurrentDayLocal().ToString();
            }

            var timeStamp = DateTime.Parse( lastReset );
            if ( DateTime.Compare( timeStamp, DateTime.UtcNow.ToLocalTime().Date ) < 0 ) // detecting if a reset happened after loading (the player was idle)
            {
                Debug.Log( "[QuestController : Loaded after a reset!]" );
                // Listeners receive the old quests before they are replaced, and quests are only
                // redrawn once the saved next reset has also been reached.
                if ( RefreshedAfterLoad != null )
                {
                    RefreshedAfterLoad( this, new QuestEventArgs( container.All.ToArray() ) );
                }

                if ( NeedsRefresh )
                {
                    RefreshQuests();
                }
                lastReset = GetCurrentDayLocal().ToString();
            }
            else
            {
                // Same day as the last reset: rewards of finished quests that were never collected
                // are collected now.
                foreach ( QuestData quest in container.All )
                {
                    if ( !quest.Reward.Collected && quest.IsCompleted )
                    {
                        quest.Reward.Collect();
                    }
                }
            }
            // After any load the next reset is moved to tomorrow.
            nextReset = GetNextDayLocal().ToString();

            if ( container.Count == 0 )
            {
                RefreshQuests();
            }

            // Handlers are removed before being added, so repeated loads after Unload do not
            // attach OnChange twice to the static events.
            QuestData.QuestCompleted -= OnChange;
            QuestData.Changed        -= OnChange;
            QuestData.QuestCompleted += OnChange;
            QuestData.Changed        += OnChange;

            IsLoaded = true;
            // Left unsaved so the next change writes the updated reset dates.
            IsSaved  = false;
        }

        private void OnChange( QuestData trigger, QuestGoalData goal )
        {
            IsSaved = false;
            Save();
        }

        public void Save()
        {
            // Skipped before loading, so a save cannot overwrite stored data with an empty state.
            if ( IsSaved || !IsLoaded )
                return;

            SaveHandler.Module.Set( "QuestInformation", JsonUtility.ToJson( this ) );
            IsSaved = true;
        }

        private static DateTime GetCurrentDayLocal()
        {
            return DateTime.Today;
        }

        private static DateTime GetNextDayLocal()
        {
            return DateTime.Today.AddDays( 1 );
        }

        public delegate void QuestCallback( object sender, QuestEventArgs args );

        public class QuestEventArgs : EventArgs
        {
            public QuestEventArgs( QuestData[] quests )
            {
                Quests = quests;
            }

            public QuestData[] Quests
            {
                get;
                private set;
            }
        }
    }
}

/*
 * Quest configuration whose goal ids are resolved into QuestGoal prototypes through the Prototypes
 * singleton the first time Goals is read, unless SetDynamicGoals has already supplied them.
 */
using System;
using System.Collections.Generic;
using PelnoLor.Core;
using UnityEngine;

namespace PelnoLor.Prototype
{
    /// <summary>
    /// Base quest data that holds reward information and links to quest goals
    /// </summary>
    [Serializable]
    public class Quest : BasePrototype
    {
        [SerializeField] private int unlockLevel;
        [SerializeField] private int slot;
        [SerializeField] private int completedRewardAmount;
        [SerializeField] private string completeRewardType;
        [SerializeField] private string[] goals;
        [NonSerialized] private QuestGoal[] loadedGoals;

        public int UnlockLevel { get { return unlockLevel; } }

        public int Slot { get { return slot; } }

        public int RewardAmount { get { return completedRewardAmount; } }

        public string RewardType { get { return completeRewardType; } }

        public QuestGoal[] Goals
        {
            get
            {
                if (loadedGoals == null)
                {
                    // Each id is lowercased before lookup; unknown ids produce null entries, and
                    // the resulting array is cached.
                    var goals = new List<QuestGoal>();

                    foreach (string q in this.goals)
                    {
                        goals.Add(Prototypes.Instance.Get<QuestGoal>(q.ToLower()));
                    }

                    loadedGoals = goals.ToArray();
                }
                return loadedGoals;
            }
        }

        /// <summary>
        /// Replaces the cached goals outright, so Goals returns these instead of the configured
        /// ids; passing null makes the next read resolve the configured ids again.
        /// </summary>
        public void SetDynamicGoals(QuestGoal[] goals)
        {
            this.loadedGoals = goals;
        }
    }
}

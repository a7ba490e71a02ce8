using System;
using UnityEngine;

namespace PelnoLor.Prototype
{
    /// <summary>
    /// Defines what a user has to do to complete a subgoal in a quest
    /// </summary>
    [Serializable]
    public class QuestGoal : BasePrototype
    {
        [SerializeField] private string condition;
        [SerializeField] private int conditionAmount;
        [SerializeField] private string[] conditionParameters;

        // Reward
        [SerializeField] private int rewardAmount;
        [SerializeField] private string rewardType;

        public string Condition { get { return condition; } }
        public int RequiredAmount { get { return conditionAmount; } }
        public string[] Parameters { get { return conditionParameters; } }

        public int RewardAmount { get { return rewardAmount; } }
        public string RewardType { get { return rewardType; } }
    }
}

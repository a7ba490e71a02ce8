/*
 * Holds read-only data for one achievement: its tier, a condition with a target count, and a
 * reward stored as a currency name plus an amount.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace PelnoLor.Prototype
{
	/// <summary>
	/// Achievement prototype.
	/// </summary>
	[Serializable]
	public class Achievement : BasePrototype
	{
		[NonSerialized]
		private Price reward;
		[SerializeField]
		private int tier;
		[SerializeField]
		private string condition;
		[SerializeField]
		private int conditionAmount;
		[SerializeField]
		private string rewardType;
		[SerializeField]
		private int rewardAmount;

		public Price Reward
		{
			get
			{
                // Builds the Price on first read and reuses it afterwards. The field is not
                // serialized, so each loaded instance rebuilds it from rewardType and
                // rewardAmount.
                if (reward == null)
                {
                    reward = new Price(rewardType.ToCurrency(), rewardAmount, true);
                }

                return reward;
			}
		}

		public int Tier
		{
			get { return tier; }
		}

		public string Condition
		{
			get { return condition; }
		}

		/// <summary>
		/// Gives the condition's target count, not the reward amount.
		/// </summary>
		public int Amount
		{
			get { return conditionAmount; }
		}
	}
}

using System;
using Newtonsoft.Json;
using UnityEngine;

namespace PelnoLor.Prototype
{
	/// <summary>
	/// Disease quality.
	/// </summary>
	[Serializable]
	public class DiseaseQuality : BasePrototype
	{
		[SerializeField] private float rewardModifier;
		[SerializeField] private float spawnInitial;
		[SerializeField] private float spawnDefault;
		[SerializeField] private int qualityValue;

		/// <summary>
		/// Gets the reward modifier.
		/// </summary>
		/// <value>The reward modifier.</value>
		public float RewardModifier { get { return rewardModifier; } }

		/// <summary>
		/// Gets the initial spawn value of the Improved Observable version of the Disease.
		/// </summary>
		/// <value>The spawn initial.</value>
		public float SpawnInitial { get { return spawnInitial; } }

		/// <summary>
		/// Gets the base observation probability.
		/// </summary>
		/// <value>The default spawn.</value>
		public float BaseObservationProbability { get { return spawnDefault; } }

		/// <summary>
		/// Gets the quality value.
		/// </summary>
		/// <value>The quality.</value>
		public int QualityValue { get { return qualityValue; } }
	}
}

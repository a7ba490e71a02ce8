using System;
using Newtonsoft.Json;
using UnityEngine;

namespace PelnoLor.Prototype
{
	/// <summary>
	/// Doctor attribute.
	/// </summary>
	[Serializable]
	public class DoctorAttribute : BasePrototype
	{
		[SerializeField]
		private int maxUpgrades;
		[SerializeField]
		private float bonusValue;
		[SerializeField]
		private float value;

		/// <summary>
		/// Gets the max upgrades.
		/// </summary>
		/// <value>The max upgrades.</value>
		public int MaxUpgrades { get { return maxUpgrades; } }

		/// <summary>
		/// Gets the bonus value.
		/// </summary>
		/// <value>The bonus value.</value>
		public float BonusValue { get { return bonusValue; } }

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The value.</value>
		public float Value { get { return value; } }
	}
}

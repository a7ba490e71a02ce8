/*
 * Holds read-only data for one disease: the room that treats it, its unlock level, its rewards,
 * its treatment time and how likely a female patient is.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace PelnoLor.Prototype
{
    [Serializable]
	public class Disease : BasePrototype, IUnlockLevel
	{
		[SerializeField] private string room;
		[SerializeField] private int unlockLevel;
		[SerializeField] private int baseReward;	
		[SerializeField] private int xPReward;	
		[SerializeField] private int treatmentTime;
		/// <summary>
		/// PickGender picks female when a random number from 0 to 1 is at or below this value, so
		/// 0.3 gives about a 30% chance.
		/// </summary>
		[SerializeField] private float patientIsFemale;

		public string Room { get { return room; } }
		public int UnlockLevel { get { return unlockLevel; } }
		public int BaseReward { get { return baseReward; } }
		public int XPReward { get { return xPReward; } }
		public int TreatmentTime { get { return treatmentTime; } }
		public float IsFemale { get { return patientIsFemale; } }
	}
}

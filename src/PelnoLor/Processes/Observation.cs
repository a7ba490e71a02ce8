/*
 * The observation of a patient in an observation room. Collecting the ended observation raises the
 * patient's disease quality by QualityIncrease: one level, unless the disease is at the best
 * quality already.
 */
using System;
using PelnoLor.Prototype;
using UnityEngine;

namespace PelnoLor.Processes
{
	[Serializable]
	public class Observation : ActivityProcess
	{
		[SerializeField]
		private int qualityIncrease;

		public Observation(int duration, int qualityValue, bool autoStart)
			: base(duration, autoStart)
		{
			qualityIncrease = qualityValue < Prototypes.Instance.MaximumDiseaseQuality ? 1 : 0;
		}

		/// <summary>
		/// Gets by how much the observation raises the disease quality.
		/// </summary>
		public int QualityIncrease
		{
			get { return qualityIncrease; }
		}
	}
}

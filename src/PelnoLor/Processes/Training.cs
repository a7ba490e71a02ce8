/*
 * The training of a doctor on the roof, from the given start time for the duration of the next
 * doctor level. The ended training is collected when the doctor levels up.
 */
using System;
using Alvario.Modules.Processes;
using UnityEngine;

namespace PelnoLor.Processes
{
	[Serializable]
	public class Training : Process, ICollectable
	{
		[SerializeField]
		private bool isCollected;

		public Training(int duration, DateTime start)
			: base(duration, start)
		{
		}

		public event CollectableCallback Collected;

		public bool IsCollected
		{
			get { return isCollected; }
		}

		public bool CanBeCollected
		{
			get { return HasEnded && !isCollected; }
		}

		/// <summary>
		/// Skips the whole remaining training time (a bought skip).
		/// </summary>
		public void RecieveSkiptime()
		{
			Skip(Remaining);
		}

		public void Collect()
		{
			if (!CanBeCollected)
			{
				return;
			}

			isCollected = true;

			if (Collected != null)
			{
				Collected(this);
			}
		}
	}
}

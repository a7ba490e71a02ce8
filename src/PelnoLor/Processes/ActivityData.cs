/*
 * The state of the activity of an ActivityProcess: how long one activity takes to come up, when the
 * current one is due and whether it is up and waiting to be collected.
 */
using System;
using UnityEngine;

namespace PelnoLor.Processes
{
	/// <summary>
	/// Data of one activity round of an <see cref="ActivityProcess"/>.
	/// </summary>
	[Serializable]
	public class ActivityData
	{
		[SerializeField]
		private float cooldown;

		[SerializeField]
		private long readyTime;

		[SerializeField]
		private bool isReady;

		public ActivityData(float cooldown)
		{
			this.cooldown = cooldown;
		}

		/// <summary>
		/// Gets whether the current activity is up and can be collected.
		/// </summary>
		public bool IsReady
		{
			get { return isReady; }
			set { isReady = value; }
		}

		/// <summary>
		/// Starts the next activity round at the given time.
		/// </summary>
		public void Restart(DateTime now)
		{
			readyTime = now.AddSeconds(cooldown).Ticks;
			isReady = false;
		}

		/// <summary>
		/// Moves the due time by the given seconds (e.g. the time a process was paused).
		/// </summary>
		public void Delay(float seconds)
		{
			readyTime += TimeSpan.FromSeconds(seconds).Ticks;
		}

		/// <summary>
		/// Gets the seconds until the current activity comes up (0 when it is up).
		/// </summary>
		public float GetRemaining(DateTime now)
		{
			if (isReady)
			{
				return 0f;
			}

			return Math.Max(0f, (float)TimeSpan.FromTicks(readyTime - now.Ticks).TotalSeconds);
		}
	}
}

/*
 * A process during which activities come up one after another: each activity is due a cooldown
 * ("ActivityPinCooldown" seconds) after the last one, is announced with ActivityEnded (the pin
 * handlers then show a pin) and, once collected, takes time off the process by the kind of pin:
 * an activity pin "ActivityPinDeduction" seconds (more with an active time booster), a bonus pin
 * "ChiefDoctorPinImpact", a video pin "VideoPinValue" and a power pin the whole remaining time.
 * An ended activity process is collected once.
 */
using System;
using Alvario.Modules.Processes;
using PelnoLor.Boosters;
using PelnoLor.Prototype;
using Process = Alvario.Modules.Processes.Process;
using UnityEngine;

namespace PelnoLor.Processes
{
	[Serializable]
	public abstract class ActivityProcess : CollectableProcess
	{
		[SerializeField]
		private ActivityData activity;

		/// <summary>
		/// Creates an activity process of the given duration.
		/// </summary>
		/// <param name="duration">The duration in seconds.</param>
		/// <param name="autoStart">Whether the process starts right away; otherwise the owner calls Start.</param>
		protected ActivityProcess(int duration, bool autoStart)
			: base(duration)
		{
			if (autoStart)
			{
				Start();
			}
		}

		/// <summary>
		/// Raised when the next activity is up and can be collected.
		/// </summary>
		public event ProcessEvent ActivityEnded;

		/// <summary>
		/// Raised when an activity was collected.
		/// </summary>
		public event ProcessEvent ActivityCollected;

		/// <summary>
		/// Gets the seconds until the next activity is up (0 while one is up or the process does not run).
		/// </summary>
		public float RemainingActivityCooldown
		{
			get
			{
				if (!IsRunning || activity == null)
				{
					return 0f;
				}

				return activity.GetRemaining(Now);
			}
		}

		/// <summary>
		/// Collects the activity that is up and takes the time of the given pin kind off the process.
		/// Without an activity up, nothing happens.
		/// </summary>
		public void CollectActivity(PinTypes type)
		{
			if (!IsRunning || activity == null || !activity.IsReady)
			{
				return;
			}

			float reduction = GetActivityReduction(type);
			activity.Restart(Now);

			ReduceTime(reduction);

			if (ActivityCollected != null)
			{
				ActivityCollected(this);
			}
		}

		/// <summary>
		/// Besides the base events, an activity that is up is announced again.
		/// </summary>
		public override void InvokeBaseEvents()
		{
			base.InvokeBaseEvents();

			if (IsRunning && activity != null && activity.IsReady && ActivityEnded != null)
			{
				ActivityEnded(this);
			}
		}

		protected override void OnStarted()
		{
			activity = new ActivityData(Constants.Instance.Get("ActivityPinCooldown"));
			activity.Restart(Now);
		}

		protected override void OnTick()
		{
			if (activity == null || activity.IsReady || activity.GetRemaining(Now) > 0f)
			{
				return;
			}

			activity.IsReady = true;

			if (ActivityEnded != null)
			{
				ActivityEnded(this);
			}
		}

		protected override void OnResumed(float pausedSeconds)
		{
			if (activity != null)
			{
				activity.Delay(pausedSeconds);
			}
		}

		private float GetActivityReduction(PinTypes type)
		{
			switch (type)
			{
				case PinTypes.Power:
					return Remaining;
				case PinTypes.Bonus:
					return Constants.Instance.Get("ChiefDoctorPinImpact");
				case PinTypes.Video:
					return Constants.Instance.Get("VideoPinValue");
				default:
					float deduction = Constants.Instance.Get("ActivityPinDeduction");
					if (BoosterController.Instance.HasActive(Boosts.Time))
					{
						deduction *= Constants.Instance.Get("TimeBoostImpact");
					}
					return deduction;
			}
		}
	}
}

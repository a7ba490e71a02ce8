/*
 * The treatment of a patient in a treatment room. One medicine can be given while it runs: it takes
 * its bonus time off the treatment (SkipTime) and raises RecievedMedicine. The ended treatment is
 * collected for the patient's rewards.
 */
using System;
using Alvario.Modules.Processes;
using UnityEngine;

namespace PelnoLor.Processes
{
	[Serializable]
	public class Treatment : ActivityProcess
	{
		[SerializeField]
		private bool recievedMedicine;

		[SerializeField]
		private float skipTime;

		public Treatment(int duration, bool autoStart)
			: base(duration, autoStart)
		{
		}

		/// <summary>
		/// Raised when the treatment recieved a medicine.
		/// </summary>
		public event ProcessEvent RecievedMedicine;

		/// <summary>
		/// Gets whether a medicine can be given now: the treatment runs and got none yet.
		/// </summary>
		public bool IsMedicineAvailable
		{
			get { return IsRunning && !recievedMedicine; }
		}

		/// <summary>
		/// Gets the seconds until a medicine can be given (0 when one can be given now).
		/// </summary>
		public float Cooldown
		{
			get { return IsMedicineAvailable ? 0f : Math.Max(0f, Remaining); }
		}

		/// <summary>
		/// Gets the seconds the recieved medicine took off the treatment.
		/// </summary>
		public float SkipTime
		{
			get { return skipTime; }
		}

		/// <summary>
		/// Gives a medicine, which takes the given seconds off the treatment (at most its remaining time).
		/// </summary>
		public void RecieveMedicine(float seconds)
		{
			if (!IsMedicineAvailable)
			{
				return;
			}

			recievedMedicine = true;
			skipTime = Math.Min(seconds, Remaining);

			ReduceTime(skipTime);

			if (RecievedMedicine != null)
			{
				RecievedMedicine(this);
			}
		}

		/// <summary>
		/// Makes an ended treatment collectable again.
		/// </summary>
		public void SetUncollected()
		{
			IsCollected = false;
		}
	}
}

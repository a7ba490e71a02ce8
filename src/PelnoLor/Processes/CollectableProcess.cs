/*
 * Base of the processes whose end is collected once (activity processes, trainings, productions):
 * an ended process that is not collected yet can be collected, which raises Collected.
 */
using System;
using Alvario.Modules.Processes;
using UnityEngine;

namespace PelnoLor.Processes
{
	[Serializable]
	public abstract class CollectableProcess : Process, ICollectable
	{
		[SerializeField]
		private bool isCollected;

		protected CollectableProcess(int duration)
			: base(duration)
		{
		}

		protected CollectableProcess(int duration, DateTime start)
			: base(duration, start)
		{
		}

		public event CollectableCallback Collected;

		public bool IsCollected
		{
			get { return isCollected; }
			protected set { isCollected = value; }
		}

		public bool CanBeCollected
		{
			get { return HasEnded && !isCollected; }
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

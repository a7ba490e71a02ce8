/*
 * The training of a doctor on the roof, from the given start time for the duration of the next
 * doctor level. The ended training is collected when the doctor levels up.
 */
using System;

namespace PelnoLor.Processes
{
	[Serializable]
	public class Training : CollectableProcess
	{
		public Training(int duration, DateTime start)
			: base(duration, start)
		{
		}

		/// <summary>
		/// Skips the whole remaining training time (a bought skip).
		/// </summary>
		public void RecieveSkiptime()
		{
			Skip(Remaining);
		}
	}
}

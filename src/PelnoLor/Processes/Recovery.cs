/*
 * The recovery of an exhausted doctor in a break room. Its activities can be collected to shorten
 * it; the ended recovery is collected to give the doctor back his stamina.
 */
using System;

namespace PelnoLor.Processes
{
	[Serializable]
	public class Recovery : ActivityProcess
	{
		public Recovery(int duration, bool autoStart)
			: base(duration, autoStart)
		{
		}
	}
}

using System;

namespace PelnoLor.Processes
{
	/// <summary>
	/// Delegate to handle events which brings an ActivityData object.
	/// </summary>
	public delegate void ActivityEvent(ActivityData data);
}

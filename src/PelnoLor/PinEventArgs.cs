using System;
using PelnoLor.Hospital.UI;

namespace PelnoLor
{
	/// <summary>
	/// Pin event arguments: the pin that was clicked.
	/// </summary>
	public class PinEventArgs : EventArgs
	{
		public PinEventArgs(Pin pin)
		{
			Pin = pin;
		}

		public Pin Pin { get; private set; }
	}
}

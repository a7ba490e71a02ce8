using UnityEngine;
using PelnoLor.DebugCore;
using PelnoLor.Prototype;
using PelnoLor.Hospital.Data;
using PelnoLor.Status;

namespace PelnoLor
{
	/// <summary>
	/// Pin event handler.
	/// </summary>
	public delegate void PinEventHandler(object sender, PinEventArgs args);
}

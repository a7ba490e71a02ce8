using UnityEngine;
using PelnoLor.Prototype;
using PelnoLor.Hospital.Data;

namespace PelnoLor
{
	/// <summary>
	/// Pin event handler.
	/// </summary>
	public delegate void PinEventHandler(object sender, PinEventArgs args);
}

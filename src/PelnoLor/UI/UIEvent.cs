using System;

namespace PelnoLor.UI
{
	/// <summary>
	/// Delegate with a UIItem object as parameter.
	/// </summary>
	public delegate void UIEventHandler(UIItem trigger);
}

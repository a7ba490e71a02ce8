namespace PelnoLor.Processes
{
	/// <summary>
	/// Callback to implement collectable methods.
	/// </summary>
	public delegate void CollectableCallback(ICollectable trigger);
}

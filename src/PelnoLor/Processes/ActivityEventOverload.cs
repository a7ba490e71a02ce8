namespace PelnoLor.Processes
{
	/// <summary>
	/// Activity event with reduction
	/// </summary>
	public delegate void ActivityEventOverload(ActivityData data, float reduction); 
}

namespace Tutorial
{
	/// <summary>
	/// Tutorial step event.
	/// </summary>
	public delegate void TutorialStepEvent(Step trigger);
}

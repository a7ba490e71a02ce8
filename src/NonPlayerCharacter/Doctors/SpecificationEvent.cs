using System;

namespace NonPlayerCharacter.Doctors
{
	/// <summary>
	/// Delegate for specification event.
	/// </summary>
	public delegate void SpecificationEvent(Specification s);
}

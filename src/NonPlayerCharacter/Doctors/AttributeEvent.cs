using System;

namespace NonPlayerCharacter.Doctors
{
    /// <summary>
    /// Attribute event.
    /// </summary>
    public delegate void AttributeEvent(Attribute sender);
}

/*
 * Three doctor attributes, each pinned to an explicit integer value.
 */
namespace NonPlayerCharacter.Doctors
{
    /// <summary>
    /// Attributes.
    /// </summary>
    public enum Attributes
    {
        Speed = 0,
        Skill = 1,
        Stamina = 2
    }
}

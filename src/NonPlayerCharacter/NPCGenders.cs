/*
 * Two NPC genders; Male is the default value, zero.
 */
namespace NonPlayerCharacter
{
    /// <summary>
    /// NPC genders.
    /// </summary>
    public enum NPCGenders
    {
        Male,
        Female,
    }
}

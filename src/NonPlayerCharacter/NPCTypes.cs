namespace NonPlayerCharacter
{
    /// <summary>
    /// Kinds of NPCs.
    /// </summary>
    public enum NPCTypes
    {
        Patient,
        Doctor,
        Nurse,
        Guide
    }
}

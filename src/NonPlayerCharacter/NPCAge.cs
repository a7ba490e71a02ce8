namespace NonPlayerCharacter
{
    /// <summary>
    /// Age class of an NPC; it chooses skeletons, animations and sounds.
    /// </summary>
    public enum NPCAge
    {
        Adult,
        Child
    }
}

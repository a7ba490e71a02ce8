namespace NonPlayerCharacter
{
    /// <summary>
    /// States of the NPC state machines (<see cref="NPCStateMachines"/>).
    /// </summary>
    public enum NPCStates
    {
        Stand,
        Walk,
        Sit,
        Treatment,
        Training,
        Leaving
    }
}

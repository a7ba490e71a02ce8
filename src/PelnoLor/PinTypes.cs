namespace PelnoLor
{
    /// <summary>
    /// Kinds of pins shown over NPCs and rooms.
    /// </summary>
    public enum PinTypes
    {
        Disease,
        Activity,
        Bonus,
        Enclosed,
        Break,
        Power,
        Video,
        Cabinet
    }
}

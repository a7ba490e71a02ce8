namespace PelnoLor.Prototype
{
    /// <summary>
    /// Processes whose duration is a constant ("Duration" + type).
    /// </summary>
    public enum ProcessTypes
    {
        Investigation,
        Observation,
        Recovery
    }
}

namespace PelnoLor
{
    /// <summary>
    /// Tabs of the doctors dialog, in the order of its tab bar.
    /// </summary>
    public enum DoctorTabTypes
    {
        Assign,
        Treatment,
        Training,
        Break,
        Buy
    }
}

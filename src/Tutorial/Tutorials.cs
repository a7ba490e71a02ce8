/*
 * Identifies each tutorial the game defines; Main holds the default value zero.
 */
namespace Tutorial
{
    /// <summary>
    /// All available tutorials
    /// </summary>
    public enum Tutorials
    {
        Main,
        BuildRooms,
        BreakRoom,
        Pharmacy,
        Training,
        PowerPin,
        Booster,
        TransferPatients,
        SwapRooms,
    }
}

/*
 * Tutorial interaction kinds, from plain clicks to process, medicine and activity actions; None is
 * zero.
 */
namespace Tutorial
{
    /// <summary>
    /// All different interactions
    /// </summary>
    public enum Interactions
    {
        None,
        Click,
        PinClick,
        RoomClick,
        Button,
        Countdown,
        UseMedicine,
        StartProcess,
        EndProcess,
        CollectActivity,
        CollectProcess,
        CanCollectActivity,
        CanUseMedicine,
    }
}

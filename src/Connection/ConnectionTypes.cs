/*
 * States a connection request reports through its OnConnection event: whether the server is
 * reachable, whether the request succeeded, and the refresh ticks while it checks or loads.
 */
namespace Connection
{
    public enum ConnectionTypes
    {
        Available,
        NotAvailable,
        Succeeded,
        Failed,
        RefreshedCheck,
        RefreshedLoad
    }
}

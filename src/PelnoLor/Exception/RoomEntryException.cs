namespace PelnoLor.Exception
{
    /// <summary>
    /// A room entry of the balancing data is unknown.
    /// </summary>
    public class RoomEntryException : System.Exception
    {
        public RoomEntryException(string message) : base(message)
        {
        }
    }
}

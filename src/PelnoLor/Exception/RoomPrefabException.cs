namespace PelnoLor.Exception
{
    /// <summary>
    /// The prefab of a room is missing.
    /// </summary>
    public class RoomPrefabException : System.Exception
    {
        public RoomPrefabException(string message) : base(message)
        {
        }
    }
}

namespace PelnoLor.Exception
{
    /// <summary>
    /// The balancing data (prototypes) is invalid.
    /// </summary>
    public class PrototypesException : System.Exception
    {
        public PrototypesException(string message) : base(message)
        {
        }
    }
}

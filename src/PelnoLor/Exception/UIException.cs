namespace PelnoLor.Exception
{
    /// <summary>
    /// A part of the user interface is missing or set up wrong.
    /// </summary>
    public class UIException : System.Exception
    {
        public UIException(string message) : base(message)
        {
        }
    }
}

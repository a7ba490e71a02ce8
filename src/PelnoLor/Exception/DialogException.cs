namespace PelnoLor.Exception
{
    /// <summary>
    /// The content of a dialog is missing or invalid.
    /// </summary>
    public class DialogException : System.Exception
    {
        public DialogException(string message) : base(message)
        {
        }
    }
}

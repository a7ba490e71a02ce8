namespace PelnoLor.Exception
{
    /// <summary>
    /// A part of the game could not be initialised.
    /// </summary>
    public class InitialisationException : System.Exception
    {
        public InitialisationException(string message) : base(message)
        {
        }
    }
}

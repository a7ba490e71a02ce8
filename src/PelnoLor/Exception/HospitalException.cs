namespace PelnoLor.Exception
{
    /// <summary>
    /// The hospital could not be built from its parts.
    /// </summary>
    public class HospitalException : System.Exception
    {
        public HospitalException(string message) : base(message)
        {
        }
    }
}

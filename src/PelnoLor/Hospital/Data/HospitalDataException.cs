/*
 * Thrown when hospital data does not fit the place it is used for.
 */
namespace PelnoLor.Hospital.Data
{
	public class HospitalDataException : System.Exception
	{
		public HospitalDataException(string message) : base(message) { }
	}
}

namespace PelnoLor.UI
{
	/// <summary>
	/// Interface to open and close different windows.
	/// </summary>
	public interface IOpenClose
	{
		/// <summary>
		/// Gets a value indicating whether this state is open.
		/// </summary>
		/// <value><c>true</c> if is open; otherwise, <c>false</c>.</value>
		bool IsOpen { get; }

		/// <summary>
		/// Open this instance.
		/// </summary>
		void Open();

		/// <summary>
		/// Close this instance.
		/// </summary>
		void Close();
	}
}

namespace PelnoLor.Processes
{
	/// <summary>
    /// Interface for managing and using collectables and their events.
    /// </summary>
    public interface ICollectable
    {
		/// <summary>
        /// Occurs when the collectable is passed by the game.
        /// </summary>
        event CollectableCallback Collected;

		/// <summary>
		/// Gets a value indicating whether this <see cref="T:PelnoLor.Processes.ICollectable"/> is collected.
		/// </summary>
		/// <value><c>true</c> if is collected; otherwise, <c>false</c>.</value>
        bool IsCollected { get; }
		/// <summary>
		/// Gets a value indicating whether this <see cref="T:PelnoLor.Processes.ICollectable"/> can be collected.
		/// </summary>
		/// <value><c>true</c> if can be collected; otherwise, <c>false</c>.</value>
        bool CanBeCollected { get; }

		/// <summary>
		/// Collect this object.
		/// </summary>
        void Collect();
    }
}

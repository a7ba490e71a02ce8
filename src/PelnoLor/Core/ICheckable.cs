namespace PelnoLor.Core
{
    /// <summary>
    /// Interface for objects which are verified while the game loads.
    /// </summary>
    public interface ICheckable
    {
        /// <summary>
        /// Gets a value indicating whether the last check found this instance valid.
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Checks this instance.
        /// </summary>
        void Check();
    }
}

namespace PelnoLor.Core
{
    /// <summary>
    /// Interface for objects which can be saved.
    /// </summary>
    public interface ISaveable
    {
        /// <summary>
        /// Gets a value indicating whether this instance is saved.
        /// </summary>
        bool IsSaved { get; }

        /// <summary>
        /// Save this instance.
        /// </summary>
        void Save();
    }
}

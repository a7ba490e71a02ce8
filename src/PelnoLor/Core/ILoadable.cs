namespace PelnoLor.Core
{
    /// <summary>
    /// Interface for objects which can be loaded.
    /// </summary>
    public interface ILoadable
    {
        /// <summary>
        /// Gets a value indicating whether this instance is loaded.
        /// </summary>
        bool IsLoaded { get; }

        /// <summary>
        /// Load this instance.
        /// </summary>
        void Load();
    }
}

namespace PelnoLor.Core
{
    /// <summary>
    /// Interface for objects which are loaded asynchronously.
    /// </summary>
    public interface ILoadAsync
    {
        /// <summary>
        /// Gets a value indicating whether loading is done.
        /// </summary>
        bool Done { get; }

        /// <summary>
        /// Gets a value indicating whether the result was checked.
        /// </summary>
        bool Checked { get; }

        /// <summary>
        /// Load this instance.
        /// </summary>
        void Load();

        /// <summary>
        /// Check this instance.
        /// </summary>
        void Check();
    }
}

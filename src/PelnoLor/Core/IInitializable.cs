namespace PelnoLor.Core
{
    /// <summary>
    /// Interface for objects which can be initialized.
    /// </summary>
    public interface IInitializable
    {
        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Gets a value indicating whether this instance can be initialized.
        /// </summary>
        bool CanBeInitialized { get; }

        /// <summary>
        /// Initialize this instance.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Enables the initialisation.
        /// </summary>
        void EnableInitialisation();
    }
}

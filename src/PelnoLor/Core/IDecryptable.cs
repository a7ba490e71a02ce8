namespace PelnoLor.Core
{
    /// <summary>
    /// Interface for objects which are decrypted while the game loads.
    /// </summary>
    public interface IDecryptable
    {
        /// <summary>
        /// Gets a value indicating whether this instance is decrypted.
        /// </summary>
        bool IsDecrypted { get; }

        /// <summary>
        /// Decrypts this instance.
        /// </summary>
        void Decrypt();
    }
}

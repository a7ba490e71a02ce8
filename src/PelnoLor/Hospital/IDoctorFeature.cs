using PelnoLor.Core;

namespace PelnoLor.Hospital
{
    /// <summary>
    /// Interface for features which are unlocked together with the doctor features of the player.
    /// </summary>
    public interface IDoctorFeature
    {
        /// <summary>
        /// Gets a value indicating whether this feature is unlocked.
        /// </summary>
        bool IsUnlocked { get; }

        /// <summary>
        /// Gets a value indicating whether this instance listens to the player.
        /// </summary>
        bool IsListeningToPlayer { get; }

        /// <summary>
        /// Checks the unlocked doctor features.
        /// </summary>
        void CheckUnlockedDoctorFeatures();

        /// <summary>
        /// Starts listening to the player.
        /// </summary>
        void ListenToPlayer();

        /// <summary>
        /// Called when the player unlocked the doctor features.
        /// </summary>
        /// <param name="player">Player.</param>
        void OnPlayerUnlockedDoctorFeatures(Player player);
    }
}

using System;

namespace NonPlayerCharacter.Doctors
{
    /// <summary>
    /// Interface for doctor property
    /// </summary>
    public interface IDoctorProperty
    {
        /// <summary>
        /// Gets the level.
        /// </summary>
        /// <value>The level.</value>
        int Level { get; }

        /// <summary>
        /// Gets the max level.
        /// </summary>
        /// <value>The max level.</value>
        int MaxLevel { get; }

        /// <summary>
        /// Gets normalized level
        /// </summary>
        float NormalizedLevel { get; }

        /// <summary>
        /// Gets a value indicating whether this instance can be upgraded.
        /// </summary>
        /// <value><c>true</c> if this instance can be upgraded; otherwise, <c>false</c>.</value>
        bool CanBeUpgraded { get; }

        /// <summary>
        /// Upgrade this instance.
        /// </summary>
        void Upgrade();

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        string Type { get; }
    }
}

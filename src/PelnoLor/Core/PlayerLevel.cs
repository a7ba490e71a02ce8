namespace PelnoLor.Core
{
    /// <summary>
    /// Player levels with a meaning of their own.
    /// </summary>
    public static class PlayerLevel
    {
        /// <summary>
        /// The highest level a player can reach.
        /// </summary>
        public const int Level170 = GlobalConstants.CurrentMaxLevel;
    }
}

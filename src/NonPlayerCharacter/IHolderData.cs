using UnityEngine;

namespace NonPlayerCharacter
{
    /// <summary>
    /// Provides interface for holder data of NPC.
    /// </summary>
    public interface IHolderData
    {
        /// <summary>
        /// Gets holder of npc.
        /// </summary>
        NonPlayerCharacter.NPCHolderData Holder { get; }
        /// <summary>
        /// Gets offset to hold npc in holder.
        /// </summary>
        UnityEngine.Vector3 Offset { get; }
    }
}

using System.Linq;
using PelnoLor.Hospital.Data;

namespace NonPlayerCharacter
{
    /// <summary>
    /// Intrface of a basic NPC.
    /// </summary>
    public interface INonPlayerCharacter
    {
        /// <summary>
        /// Gets identifier of npc.
        /// </summary>
        int Identifier { get; }
        /// <summary>
        /// Gets holder of npc.
        /// </summary>
        NonPlayerCharacter.NPCHolderData Holder { get; }

        /// <summary>
        /// Attachs npc to holder.
        /// </summary>
        void AttachTo(NPCHolderData holder);
        /// <summary>
        /// Remove npc from holder.
        /// </summary>
        void RemoveFrom();
    }
}

using PelnoLor.Hospital.Slots;

namespace NonPlayerCharacter
{
    /// <summary>
    /// Interface of a basic NPC holder.
    /// </summary>
    public interface INonPlayerCharacterHolder
    {
        /// <summary>
        /// Gets identifier of npc holder.
        /// </summary>
        int Identifier { get; }
        /// <summary>
        /// Gets list of slots containing npcs.
        /// </summary>
        PelnoLor.Hospital.Slots.ISlotList Slots { get; }

        /// <summary>
        /// Adds npc to holder.
        /// </summary>
        void Add(NonPlayerCharacter.NPCData npc);
        /// <summary>
        /// Removes npc from holder.
        /// </summary>
        void Remove(NonPlayerCharacter.NPCData npc);
        /// <summary>
        /// Determines whether holder contains npc.
        /// </summary>
        bool Contains(NonPlayerCharacter.NPCData npc);
        /// <summary>
        /// Determines whether this holder has a free spot to place the NPC
        /// in its slots.
        /// </summary>
        bool HasFreeSpot(NonPlayerCharacter.NPCData npc);
    }
}

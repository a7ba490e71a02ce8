using System.Collections.Generic;
using NonPlayerCharacter;

namespace PelnoLor.Hospital.Slots
{
    /// <summary>
    /// Interface for a list of slots holding npcs.
    /// </summary>
    public interface ISlotList : IEnumerable<NPCData>
    {
        /// <summary>
        /// Gets the count of npcs.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Adds the npc.
        /// </summary>
        void Add(NPCData data);

        /// <summary>
        /// Determines whether the list contains the npc.
        /// </summary>
        bool Contains(NPCData data);

        /// <summary>
        /// Removes the npc.
        /// </summary>
        void Remove(NPCData data);

        /// <summary>
        /// Gets the index of the npc among npcs of its type.
        /// </summary>
        int TypeIndexOf(NPCData data);

        /// <summary>
        /// Gets the index of the npc in the whole list.
        /// </summary>
        int RealIndexOf(NPCData data);

        /// <summary>
        /// Determines whether the list contains an npc of the given type.
        /// </summary>
        bool Contains<T>() where T : NPCData;

        /// <summary>
        /// Gets the count of npcs of the given type.
        /// </summary>
        int CountOfType<T>() where T : NPCData;

        /// <summary>
        /// Gets the npc of the given type at the index.
        /// </summary>
        T ElementAt<T>(int index) where T : NPCData;

        /// <summary>
        /// Gets the first npc of the given type.
        /// </summary>
        T First<T>() where T : NPCData;

        /// <summary>
        /// Gets all npcs of the given type.
        /// </summary>
        T[] OfType<T>() where T : NPCData;
    }
}

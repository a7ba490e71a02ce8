/*
 * Exception for character errors that carries only a message, raised for example when no state
 * machine exists for an NPC's age.
 */
using System;

namespace NonPlayerCharacter
{
    /// <summary>
    /// NonPlayerCharacter exception.
    /// </summary>
    public class NPCException : Exception
    {
        public NPCException(string message) : base(message)
        {
        }
    }
}

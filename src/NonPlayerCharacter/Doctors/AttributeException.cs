/*
 * Defines an exception that is thrown when an attribute is missing or undeclared.
 */
using System;

namespace NonPlayerCharacter.Doctors
{
    /* Sent, when an attribute is not found/declared */
    internal class AttributeException : Exception
    {
        public AttributeException(string message) : base(message) { } /* Custom exception message */
    }
}

/*
 * Exception raised by tutorial code, carrying only a message.
 */
using System;

namespace Tutorial
{
    class TutorialException : Exception
    {
        public TutorialException(string message) : base(message) { }
    }
}

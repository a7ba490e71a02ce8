/*
 * Exception raised for unloaded or missing styles, duplicate style parts and values that cannot be
 * applied.
 */
using System;

namespace Alvario.Modules.Styles
{
    internal class StyleException : Exception
    {
        public StyleException(string message) : base(message) { }
    }
}

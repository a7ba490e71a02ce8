/*
 * Exception type the Json namespace throws for invalid input, such as a null item.
 */
using System;

namespace Json
{
   public class JsonException : Exception
    {
        public JsonException(string message) : base(message)
        {
        }
   }
}

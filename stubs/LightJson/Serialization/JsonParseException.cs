// Replacement for the LightJson library's JsonParseException: malformed JSON text.
using System;

namespace LightJson.Serialization
{
    public sealed class JsonParseException : Exception
    {
        public JsonParseException(string message, int position)
            : base($"{message} at position {position}")
        {
        }
    }
}

// Replacement for the LightJson library's JsonArray: an ordered list of JSON values.
using System.Collections;
using System.Collections.Generic;
using LightJson.Serialization;

namespace LightJson
{
    public sealed class JsonArray : IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> items;

        public JsonArray(params JsonValue[] values)
        {
            items = new List<JsonValue>(values);
        }

        public JsonArray(IEnumerable<JsonValue> values)
        {
            items = new List<JsonValue>(values);
        }

        public int Count => items.Count;

        /// <summary>An index out of range reads as JsonValue.Null.</summary>
        public JsonValue this[int index] => index >= 0 && index < items.Count ? items[index] : JsonValue.Null;

        public JsonArray Add(JsonValue value)
        {
            items.Add(value);
            return this;
        }

        public IEnumerator<JsonValue> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => JsonWriter.Serialize(this);

        public string ToString(bool pretty) => JsonWriter.Serialize(this, pretty);
    }
}

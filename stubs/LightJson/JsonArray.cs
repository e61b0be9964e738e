// Replacement for the LightJson library's JsonArray: an ordered list of JSON values.
using System.Collections;
using System.Collections.Generic;
using LightJson.Serialization;

namespace LightJson
{
    public sealed class JsonArray : IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> items;

        public JsonArray()
        {
            items = new List<JsonValue>();
        }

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
        public JsonValue this[int index]
        {
            get => index >= 0 && index < items.Count ? items[index] : JsonValue.Null;
            set => items[index] = value;
        }

        public JsonArray Add(JsonValue value)
        {
            items.Add(value);
            return this;
        }

        public JsonArray Insert(int index, JsonValue value)
        {
            items.Insert(index, value);
            return this;
        }

        public JsonArray Remove(int index)
        {
            items.RemoveAt(index);
            return this;
        }

        public bool Contains(JsonValue value) => items.Contains(value);

        public void Clear() => items.Clear();

        public IEnumerator<JsonValue> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => JsonWriter.Serialize(this);

        public string ToString(bool pretty) => JsonWriter.Serialize(this, pretty);
    }
}

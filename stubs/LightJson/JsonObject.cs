// Replacement for the LightJson library's JsonObject: an ordered map of named JSON values.
using System.Collections;
using System.Collections.Generic;
using LightJson.Serialization;

namespace LightJson
{
    public sealed class JsonObject : IEnumerable<KeyValuePair<string, JsonValue>>
    {
        private readonly Dictionary<string, JsonValue> properties = new Dictionary<string, JsonValue>();

        public int Count => properties.Count;

        /// <summary>A missing key reads as JsonValue.Null.</summary>
        public JsonValue this[string key]
        {
            get => properties.TryGetValue(key, out JsonValue value) ? value : JsonValue.Null;
            set => properties[key] = value;
        }

        public JsonObject Add(string key, JsonValue value)
        {
            properties.Add(key, value);
            return this;
        }

        public bool ContainsKey(string key) => properties.ContainsKey(key);

        public bool TryGetValue(string key, out JsonValue value) => properties.TryGetValue(key, out value);

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator() => properties.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => JsonWriter.Serialize(this);

        public string ToString(bool pretty) => JsonWriter.Serialize(this, pretty);
    }
}

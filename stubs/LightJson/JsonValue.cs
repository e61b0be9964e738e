// Replacement for the LightJson library's JsonValue: one JSON value of any kind.
using System;
using System.Globalization;
using LightJson.Serialization;

namespace LightJson
{
    public enum JsonValueType
    {
        Null,
        Boolean,
        Number,
        String,
        Object,
        Array
    }

    public readonly struct JsonValue : IEquatable<JsonValue>
    {
        public static readonly JsonValue Null = default;

        private readonly double number;
        private readonly object reference;

        public JsonValueType Type { get; }

        public JsonValue(bool? value)
        {
            Type = value.HasValue ? JsonValueType.Boolean : JsonValueType.Null;
            number = value == true ? 1 : 0;
            reference = null;
        }

        public JsonValue(double? value)
        {
            Type = value.HasValue ? JsonValueType.Number : JsonValueType.Null;
            number = value ?? 0;
            reference = null;
        }

        public JsonValue(string value) : this(value, value == null ? JsonValueType.Null : JsonValueType.String) { }
        public JsonValue(JsonObject value) : this(value, value == null ? JsonValueType.Null : JsonValueType.Object) { }
        public JsonValue(JsonArray value) : this(value, value == null ? JsonValueType.Null : JsonValueType.Array) { }

        private JsonValue(object value, JsonValueType type)
        {
            Type = type;
            number = 0;
            reference = value;
        }

        public bool IsNull => Type == JsonValueType.Null;
        public bool IsInteger => Type == JsonValueType.Number && number == Math.Floor(number) && number >= int.MinValue && number <= int.MaxValue;
        public bool IsString => Type == JsonValueType.String;
        public bool IsJsonObject => Type == JsonValueType.Object;
        public bool IsJsonArray => Type == JsonValueType.Array;

        public bool AsBoolean => Type switch
        {
            JsonValueType.Boolean or JsonValueType.Number => number != 0,
            JsonValueType.String => (string)reference != "",
            JsonValueType.Object or JsonValueType.Array => true,
            _ => false
        };

        public double AsNumber => Type switch
        {
            JsonValueType.Boolean or JsonValueType.Number => number,
            JsonValueType.String => double.TryParse((string)reference, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0,
            _ => 0
        };

        /// <summary>
        /// This stub casts AsNumber straight to int with no range check, while LightJson clamps
        /// values above int.MaxValue or below int.MinValue to those limits.
        /// </summary>
        public int AsInteger => (int)AsNumber;

        public string AsString => Type switch
        {
            JsonValueType.Boolean => number != 0 ? "true" : "false",
            JsonValueType.Number => number.ToString("R", CultureInfo.InvariantCulture),
            JsonValueType.String => (string)reference,
            _ => null
        };

        public JsonObject AsJsonObject => reference as JsonObject;
        public JsonArray AsJsonArray => reference as JsonArray;

        /// <summary>
        /// On a value that is not an object, AsJsonObject is null in this stub, so the lookup
        /// throws NullReferenceException; LightJson's indexer throws InvalidOperationException
        /// instead. The int indexer below does the same with arrays.
        /// </summary>
        public JsonValue this[string key] => AsJsonObject[key];

        public JsonValue this[int index] => AsJsonArray[index];

        public static implicit operator JsonValue(bool? value) => new JsonValue(value);
        public static implicit operator JsonValue(double? value) => new JsonValue(value);
        public static implicit operator JsonValue(string value) => new JsonValue(value);
        public static implicit operator JsonValue(JsonObject value) => new JsonValue(value);
        public static implicit operator JsonValue(JsonArray value) => new JsonValue(value);

        public static explicit operator bool(JsonValue value) => value.AsBoolean;
        public static explicit operator int(JsonValue value) => value.AsInteger;
        public static explicit operator string(JsonValue value) => value.AsString;
        public static explicit operator JsonObject(JsonValue value) => value.AsJsonObject;

        public static bool operator ==(JsonValue a, JsonValue b) => a.Equals(b);
        public static bool operator !=(JsonValue a, JsonValue b) => !a.Equals(b);

        public bool Equals(JsonValue other) =>
            Type == other.Type && number == other.number && Equals(reference, other.reference);

        public override bool Equals(object obj) => obj is JsonValue other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Type, number, reference);

        public override string ToString() => JsonWriter.Serialize(this);

    }
}

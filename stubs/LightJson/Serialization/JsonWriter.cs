// Replacement for the LightJson library's JsonWriter: JSON text from a JsonValue.
using System.Globalization;
using System.Text;

namespace LightJson.Serialization
{
    public static class JsonWriter
    {
        /// <summary>Pretty output puts each member on its own line, indented by tabs.</summary>
        public static string Serialize(JsonValue value, bool pretty = false)
        {
            StringBuilder builder = new StringBuilder();
            Write(builder, value, pretty, 0);
            return builder.ToString();
        }

        private static void Write(StringBuilder builder, JsonValue value, bool pretty, int depth)
        {
            switch (value.Type)
            {
                case JsonValueType.Null: builder.Append("null"); break;
                case JsonValueType.Boolean: builder.Append(value.AsBoolean ? "true" : "false"); break;
                case JsonValueType.Number: WriteNumber(builder, value.AsNumber); break;
                case JsonValueType.String: WriteString(builder, value.AsString); break;
                case JsonValueType.Object:
                    JsonObject obj = value.AsJsonObject;
                    builder.Append('{');
                    int i = 0;
                    foreach (var pair in obj)
                    {
                        if (i++ > 0) builder.Append(',');
                        NewLine(builder, pretty, depth + 1);
                        WriteString(builder, pair.Key);
                        builder.Append(pretty ? ": " : ":");
                        Write(builder, pair.Value, pretty, depth + 1);
                    }
                    if (obj.Count > 0) NewLine(builder, pretty, depth);
                    builder.Append('}');
                    break;
                case JsonValueType.Array:
                    JsonArray array = value.AsJsonArray;
                    builder.Append('[');
                    for (int j = 0; j < array.Count; j++)
                    {
                        if (j > 0) builder.Append(',');
                        NewLine(builder, pretty, depth + 1);
                        Write(builder, array[j], pretty, depth + 1);
                    }
                    if (array.Count > 0) NewLine(builder, pretty, depth);
                    builder.Append(']');
                    break;
            }
        }

        private static void NewLine(StringBuilder builder, bool pretty, int depth)
        {
            if (!pretty) return;
            builder.Append('\n').Append('\t', depth);
        }

        /// <summary>NaN and infinities are written as bare NaN, Infinity, -Infinity; the reader accepts them.</summary>
        private static void WriteNumber(StringBuilder builder, double number)
        {
            // LightJson's writer throws a JsonSerializationException for NaN and infinities rather
            // than writing them.
            if (double.IsNaN(number)) builder.Append("NaN");
            else if (double.IsPositiveInfinity(number)) builder.Append("Infinity");
            else if (double.IsNegativeInfinity(number)) builder.Append("-Infinity");
            else builder.Append(number.ToString("R", CultureInfo.InvariantCulture));
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    default:
                        if (c < ' ') builder.Append("\\u").Append(((int)c).ToString("x4"));
                        else builder.Append(c);
                        break;
                }
            }
            builder.Append('"');
        }
    }
}

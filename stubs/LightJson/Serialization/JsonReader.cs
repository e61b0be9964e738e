// Replacement for the LightJson library's JsonReader: parses JSON text into a JsonValue.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace LightJson.Serialization
{
    public sealed class JsonReader
    {
        private readonly string text;
        private int pos;

        private JsonReader(string text)
        {
            this.text = text;
        }

        public static JsonValue Parse(string text)
        {
            JsonReader reader = new JsonReader(text);
            JsonValue value = reader.ReadValue();
            reader.SkipWhitespace();
            if (reader.pos < text.Length)
            {
                throw new JsonParseException("Unexpected text after the value", reader.pos);
            }
            return value;
        }

        public static JsonValue ParseFile(string path) => Parse(File.ReadAllText(path));

        private void SkipWhitespace()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
            {
                pos++;
            }
        }

        private char Peek()
        {
            SkipWhitespace();
            if (pos >= text.Length)
            {
                throw new JsonParseException("Unexpected end of text", pos);
            }
            return text[pos];
        }

        private void Expect(char c)
        {
            if (Peek() != c)
            {
                throw new JsonParseException($"Expected '{c}'", pos);
            }
            pos++;
        }

        private bool ReadWord(string word)
        {
            if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0) return false;
            pos += word.Length;
            return true;
        }

        private JsonValue ReadValue()
        {
            char c = Peek();
            switch (c)
            {
                case '{': return ReadObject();
                case '[': return ReadArray();
                case '"': return ReadString();
            }
            if (ReadWord("null")) return JsonValue.Null;
            if (ReadWord("true")) return true;
            if (ReadWord("false")) return false;
            // This stub accepts the bare words NaN, Infinity and -Infinity as numbers, while
            // LightJson's reader, like standard JSON, rejects them.
            if (ReadWord("NaN")) return double.NaN;
            if (ReadWord("Infinity")) return double.PositiveInfinity;
            if (ReadWord("-Infinity")) return double.NegativeInfinity;
            return ReadNumber();
        }

        private JsonObject ReadObject()
        {
            JsonObject obj = new JsonObject();
            Expect('{');
            if (Peek() == '}')
            {
                pos++;
                return obj;
            }
            while (true)
            {
                if (Peek() != '"') throw new JsonParseException("Expected a property name", pos);
                string key = ReadString();
                Expect(':');
                // In this stub a repeated key overwrites the earlier value, while LightJson's
                // reader throws a JsonParseException for duplicate object keys.
                obj[key] = ReadValue();
                char c = Peek();
                pos++;
                if (c == '}') return obj;
                if (c != ',') throw new JsonParseException("Expected ',' or '}'", pos - 1);
            }
        }

        private JsonArray ReadArray()
        {
            JsonArray array = new JsonArray();
            Expect('[');
            if (Peek() == ']')
            {
                pos++;
                return array;
            }
            while (true)
            {
                array.Add(ReadValue());
                char c = Peek();
                pos++;
                if (c == ']') return array;
                if (c != ',') throw new JsonParseException("Expected ',' or ']'", pos - 1);
            }
        }

        private string ReadString()
        {
            Expect('"');
            StringBuilder builder = new StringBuilder();
            while (true)
            {
                if (pos >= text.Length) throw new JsonParseException("Unterminated string", pos);
                char c = text[pos++];
                if (c == '"') return builder.ToString();
                if (c != '\\')
                {
                    builder.Append(c);
                    continue;
                }
                if (pos >= text.Length) throw new JsonParseException("Unterminated string", pos);
                char e = text[pos++];
                switch (e)
                {
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'u':
                        if (pos + 4 > text.Length) throw new JsonParseException("Bad unicode escape", pos);
                        builder.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber));
                        pos += 4;
                        break;
                    // In this stub any other escaped character is kept as itself, so \x gives x,
                    // while LightJson accepts only the standard JSON escapes and throws on the
                    // rest.
                    default: builder.Append(e); break;
                }
            }
        }

        private JsonValue ReadNumber()
        {
            int start = pos;
            while (pos < text.Length && "+-0123456789.eE".IndexOf(text[pos]) >= 0)
            {
                pos++;
            }
            if (!double.TryParse(text.AsSpan(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
            {
                throw new JsonParseException("Unexpected character", start);
            }
            return number;
        }
    }
}

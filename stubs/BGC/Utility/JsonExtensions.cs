// Replacement for the BGC library's ToJsonArray extensions.
using System;
using System.Collections.Generic;
using System.Linq;
using LightJson;

namespace BGC.Utility
{
    public static class JsonExtensions
    {
        public static JsonArray ToJsonArray(this IEnumerable<int> values) =>
            new JsonArray(values.Select(x => (JsonValue)x));

        public static JsonArray ToJsonArray<T>(this IEnumerable<T> values, Func<T, JsonValue> selector) =>
            new JsonArray(values.Select(selector));
    }
}

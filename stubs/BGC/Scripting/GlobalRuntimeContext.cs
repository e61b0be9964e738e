// Replaces the maker's BGC.Scripting library: the battery's script variables, local script contexts and
// scripts (statements and conditions evaluated with DynamicExpresso): called members only.
using System;
using System.Collections.Generic;
using BGC.Parameters;
using LightJson;

namespace BGC.Scripting
{
    /// <summary>
    /// The variables a battery's scripts, stages and assessments share.
    /// </summary>
    public class GlobalRuntimeContext
    {
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>();

        internal IEnumerable<KeyValuePair<string, object>> Variables => variables;

        public bool VariableExists(string key) => variables.ContainsKey(key);

        /// <summary>
        /// The value converted to T; a missing variable is a ScriptRuntimeException.
        /// </summary>
        public T GetExistingValue<T>(string key)
        {
            if (!variables.TryGetValue(key, out object value))
            {
                throw new ScriptRuntimeException($"Variable \"{key}\" does not exist");
            }
            return (T)PropertySerializer.ConvertValue(value, typeof(T));
        }

        public void SetExistingValue(string key, object value)
        {
            if (!variables.ContainsKey(key))
            {
                throw new ScriptRuntimeException($"Variable \"{key}\" does not exist");
            }
            variables[key] = value;
        }

        /// <summary>
        /// Declares the variable, or replaces it when it exists; value is converted to type.
        /// </summary>
        public void DeclareVariable(string key, Type type, object value)
        {
            variables[key] = PropertySerializer.ConvertValue(value, type);
        }

        public JsonObject Serialize()
        {
            JsonObject data = new JsonObject();
            foreach (KeyValuePair<string, object> variable in variables)
            {
                data[variable.Key] = PropertySerializer.ToJson(variable.Value);
            }
            return data;
        }
    }

    public class ScriptRuntimeException : Exception
    {
        public ScriptRuntimeException(string message) : base(message) { }

        public ScriptRuntimeException(string message, Exception innerException) : base(message, innerException) { }
    }
}

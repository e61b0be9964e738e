// Replaces the maker's BGC.Scripting runtime context: local variables over the global context.
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicExpresso;
using DynamicExpresso.Exceptions;

namespace BGC.Scripting
{
    /// <summary>
    /// One script's scope: its locals (declared with "var") shadow the global variables.
    /// </summary>
    public class ScriptRuntimeContext
    {
        private readonly Dictionary<string, object> locals = new Dictionary<string, object>();

        private readonly GlobalRuntimeContext globalContext;

        public ScriptRuntimeContext(GlobalRuntimeContext globalContext)
        {
            this.globalContext = globalContext;
        }

        /// <summary>
        /// A C# expression over the variables; parse and type errors are ScriptRuntimeExceptions.
        /// </summary>
        public object Evaluate(string expression)
        {
            Interpreter interpreter = new Interpreter();
            foreach (KeyValuePair<string, object> variable in globalContext.Variables.Concat(locals))
            {
                interpreter.SetVariable(variable.Key, variable.Value, variable.Value?.GetType() ?? typeof(object));
            }

            try
            {
                return interpreter.Eval(expression);
            }
            catch (Exception e) when (e is DynamicExpressoException || e is InvalidCastException)
            {
                throw new ScriptRuntimeException($"{e.Message} in \"{expression}\"", e);
            }
        }

        public void DeclareLocal(string name, object value)
        {
            locals[name] = value;
        }

        /// <summary>
        /// Sets the local of that name, else the global one (declared when missing).
        /// </summary>
        public void SetValue(string name, object value)
        {
            if (locals.ContainsKey(name))
            {
                locals[name] = value;
            }
            else
            {
                globalContext.DeclareVariable(name, value?.GetType() ?? typeof(object), value);
            }
        }
    }
}

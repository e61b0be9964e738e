// Replaces the maker's BGC.Scripting scripts: statements separated by ';' or line ends.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using BGC.Parameters;

namespace BGC.Scripting
{
    /// <summary>
    /// Statements: "var x = expr" (local), "x = expr", "x += expr" (also -= *= /=), "x++", "x--", or a
    /// bare expression (C# syntax, via DynamicExpresso). Assigning an unknown name declares it in the
    /// global context.
    /// </summary>
    public class Script
    {
        private static readonly Regex assignment = new Regex(@"^(var\s+)?([A-Za-z_]\w*)\s*([-+*/]?)=(?!=)\s*(.+)$", RegexOptions.Singleline);
        private static readonly Regex increment = new Regex(@"^([A-Za-z_]\w*)\s*(\+\+|--)$");

        /// <summary>Each statement: the value of expression, assigned to target when there is one.</summary>
        private readonly List<(string target, bool declaresLocal, string expression)> statements =
            new List<(string, bool, string)>();

        public static Script Parse(string text)
        {
            Script script = new Script();
            foreach (string part in Split(text ?? ""))
            {
                string statement = part.Trim();
                Match match;
                if (statement.Length == 0)
                {
                    continue;
                }
                else if ((match = increment.Match(statement)).Success)
                {
                    script.statements.Add((match.Groups[1].Value, false, $"{match.Groups[1].Value} {match.Groups[2].Value[0]} 1"));
                }
                else if ((match = assignment.Match(statement)).Success)
                {
                    string name = match.Groups[2].Value;
                    string op = match.Groups[3].Value;
                    string expression = op.Length == 0 ? match.Groups[4].Value : $"{name} {op} ({match.Groups[4].Value})";
                    script.statements.Add((name, match.Groups[1].Success, expression));
                }
                else
                {
                    script.statements.Add((null, false, statement));
                }
            }
            return script;
        }

        public void Execute(ScriptRuntimeContext context)
        {
            Run(context);
        }

        public void Execute(GlobalRuntimeContext context)
        {
            Run(new ScriptRuntimeContext(context));
        }

        /// <summary>
        /// Runs every statement and returns the last one's value as T (e.g. a condition as bool).
        /// </summary>
        public T Evaluate<T>(ScriptRuntimeContext context)
        {
            object value = Run(context);
            try
            {
                return (T)PropertySerializer.ConvertValue(value, typeof(T));
            }
            catch (System.Exception e) when (e is System.InvalidCastException || e is System.FormatException)
            {
                throw new ScriptRuntimeException($"Script result \"{value}\" is not {typeof(T).Name}", e);
            }
        }

        private object Run(ScriptRuntimeContext context)
        {
            object value = null;
            foreach (var (target, declaresLocal, expression) in statements)
            {
                value = context.Evaluate(expression);
                if (declaresLocal)
                {
                    context.DeclareLocal(target, value);
                }
                else if (target != null)
                {
                    context.SetValue(target, value);
                }
            }
            return value;
        }

        /// <summary>
        /// Splits at ';' and line ends outside string and char literals.
        /// </summary>
        private static IEnumerable<string> Split(string text)
        {
            StringBuilder current = new StringBuilder();
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == '\\' && i + 1 < text.Length)
                    {
                        current.Append(c);
                        c = text[++i];
                    }
                    else if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                }
                else if (c == ';' || c == '\n' || c == '\r')
                {
                    yield return current.ToString();
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            yield return current.ToString();
        }
    }
}

// Files import BGC.Scripting.Members; nothing in it is used.
namespace BGC.Scripting.Members { }

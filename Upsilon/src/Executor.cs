/*
 * Static entry points that build a Script either from a string or from a file read through the
 * options' ScriptLoader. Each runs Parse, and optionally Evaluate, in that order before returning
 * the script. The EvaluateScript and EvaluateFunction helpers chain these methods. A string that
 * is not a file is labelled "unnamed".
 */
using System.Collections;
using Upsilon.Binder;
using Upsilon.Evaluator;

namespace Upsilon
{
    /// <summary>
    /// The executor for a given script
    /// </summary>
    public static class Executor
    {
        /// <summary>
        /// Used by every call that passes null options, so they all share one ScriptLoader and one
        /// ModuleHandler, and modules cached by one such call are seen by the next.
        /// </summary>
        private static readonly ScriptOptions DefaultOptions = new ScriptOptions();

        /// <summary>
        /// Runs parsing on the code but doesn't evaluate
        /// </summary>
        /// <param name="input">input string</param>
        /// <param name="options">options</param>
        /// <returns>parsed script</returns>
        public static Script ParseInput(string input, ScriptOptions options = null)
        {
            options ??= DefaultOptions;

            Script script = new Script(input, "unnamed", options);
            script.Parse();
            return script;
        }

        public static Script ParseFile(string fileName, ScriptOptions options = null)
        {
            options ??= DefaultOptions;
            string data = options.ScriptLoader.LoadFile(fileName);
            // A null from the loader comes back as a null Script rather than an exception, so
            // callers must check for it.
            if (data == null)
                return null;

            Script script = new Script(data, fileName, options);
            script.Parse();

            return script;
        }

        public static Script ParseInputAndEvaluate(string input, ScriptOptions options = null)
        {
            options ??= DefaultOptions;

            Script script = new Script(input, "unnamed", options);
            script.Parse();
            script.Evaluate();
            return script;
        }

        public static Script ParseFileAndEvaluate(string fileName, ScriptOptions options = null)
        {
            options ??= DefaultOptions;
            string data = options.ScriptLoader.LoadFile(fileName);
            if (data == null)
                return null;

            Script script = new Script(data, fileName, options);
            script.Parse();
            script.Evaluate();
            return script;
        }

        /// <summary>
        /// Only parses: the new script continues from the given one, and evaluation is left to the
        /// caller. ModuleHandler binds the result of this call.
        /// </summary>
        public static Script ContinueWith(Script script, string input, string fileName = "unnamed")
        {
            Script newScript = Script.ContinueWith(script, fileName, input);
            newScript.Parse();
            return newScript;
        }

        /// <summary>
        /// Unlike the string overload, the tree is already bound here, so parsing is skipped and
        /// the script is evaluated at once.
        /// </summary>
        public static Script ContinueWith(Script script, BoundScript bound)
        {
            Script newScript = Script.ContinueWith(script, bound);
            newScript.Evaluate();
            return newScript;
        }

        public static T EvaluateScript<T>(string input, ScriptOptions options = null)
        {
            Script script = ParseInput(input, options);
            return script.Evaluate<T>();
        }

        public static object EvaluateScript(string input, ScriptOptions options = null)
        {
            Script script = ParseInput(input, options);
            return script.Evaluate();
        }

        public static object EvaluateScript(BoundScript input, ScriptOptions options = null)
        {
            Script script = new Script(input, options ?? DefaultOptions);
            return script.Evaluate();
        }

        public static T EvaluateFunction<T>(string input, string function, object[] parameters = null,
            ScriptOptions options = null)
        {
            // The whole script body is evaluated first, then the named function is called on that
            // same Script with the given parameters, which may be null.
            Script script = ParseInputAndEvaluate(input, options);
            return script.EvaluateFunction<T>(function, parameters);
        }

        public static object EvaluateFunction(string input, string function, object[] parameters = null,
            ScriptOptions options = null)
        {
            Script script = ParseInputAndEvaluate(input, options);
            return script.EvaluateFunction(function, parameters);
        }

        public static IEnumerator EvaluateFunctionCoroutine(string input, string function, object[] parameters = null,
            ScriptOptions options = null)
        {
            // The script body has already been evaluated eagerly by this point; only the function
            // call itself is handed back as an enumerator.
            Script script = ParseInputAndEvaluate(input, options);
            return script.EvaluateFunctionCoroutine(function, parameters);
        }
    }
}

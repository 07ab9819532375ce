/*
 * Runs either a whole bound script or one named function from it against an evaluation scope.
 * Evaluate first marks statements under debugger breakpoints. It then evaluates the script with a
 * fresh EvaluationState and returns the returned value, or failing that the last value. The
 * function paths look up the name in the scope and require a runtime function. They pick the
 * overload that matches the host arguments and run it after converting those arguments to script
 * values. The coroutine path also requires the function to be a coroutine.
 */
using System.Collections;
using System.Linq;
using Upsilon.BaseTypes;
using Upsilon.Binder;
using Upsilon.Evaluator.Debugging;
using Upsilon.Exceptions;
using Upsilon.Parser;
using Upsilon.Utilities;
using ScriptFunction = Upsilon.BaseTypes.ScriptFunction;

namespace Upsilon.Evaluator
{
    internal class Evaluator
    {
        private readonly Script _script;
        private Diagnostics _diagnostics;

        /// <summary>
        /// The scope every evaluation reads and writes; CreateWithSetScope shares a caller's scope
        /// instead of making a child scope.
        /// </summary>
        internal EvaluationScope Scope { get; private set; }

        /// <summary>
        /// Wraps the given parent in a new child scope, so assignments to names already held by the
        /// parent reach the parent.
        /// </summary>
        internal Evaluator(Diagnostics diagnostics, EvaluationScope parentScope, Script script)
        {
            _diagnostics = diagnostics;
            _script = script;
            Scope = new EvaluationScope(parentScope);
        }

        private Evaluator(Script script)
        {
            _script = script;
        }

        /// <summary>
        /// Script uses this so that continued scripts can share one scope and see each other's
        /// globals.
        /// </summary>
        internal static Evaluator CreateWithSetScope(Diagnostics diagnostics, EvaluationScope scope, Script script)
        {
            return new Evaluator(script)
            {
                _diagnostics = diagnostics,
                Scope = scope
            };
        }

        public ScriptType Evaluate(BoundScript e)
        {
            // Breakpoints are marked only when a debugger is attached and the script has a file
            // name to match against the session's file info.
            if (DebugSession.DebuggerAttached && !string.IsNullOrWhiteSpace(e.FileName))
            {
                DebugFile info = DebugSession.GetFileInfo(e.FileName);
                if (info != null)
                {
                    foreach (Breakpoint breakpoint in info.Breakpoints)
                    {
                        // Each breakpoint flags the innermost statement at its line and position.
                        var statement = e.GetBottomStatementAtPosition(breakpoint.Line, breakpoint.Position);
                        statement.HasBreakpoint = true;
                    }
                }
            }

            // A new state for each run, so a return or break from an earlier run does not carry
            // over.
            var state = new EvaluationState
            {
                Script = _script
            };
            e.Evaluate(Scope, _diagnostics, ref state);
            // An explicit return takes priority; otherwise the value of the last evaluated
            // statement is the result.
            if (state.ReturnValue != null)
                return state.ReturnValue;

            return state.LastValue;
        }

        public ScriptType Evaluate(BoundScript e, string functionName, object[] parameters)
        {
            // The function is found only by name in the scope chain, so it must already be there,
            // for instance after Evaluate has run the script that defines it.
            if (!Scope.TryGet(functionName, out ScriptType function) ||
            function.Type != Type.Function)
            {
                throw new System.ArgumentException("Function '" + functionName + "' could not be found");
            }

            var scriptFunction = (ScriptFunction.ScriptRuntimeFunction)function;
            // Overload selection uses the raw host arguments; null parameters means a call with no
            // arguments.
            ScriptFunction.ScriptRuntimeFunction.ScriptRuntimeFunctionOption validOption = scriptFunction.GetValidOption(parameters);
            if (validOption == null)
            {
                if (parameters == null)
                {
                    throw new EvaluationException(_script.FileName, "No function found with name '" + functionName + "' and no parameters.", e.Span);
                }

                throw new EvaluationException(_script.FileName, "No function found with name '" + functionName + "' and available parameters " +
                        string.Join(", ", parameters.Select(x => x.GetType().Name ?? "")), e.Span);
            }

            // A default text span is passed because this call does not come from a source
            // location.
            return validOption.Run(
                _diagnostics,
                parameters?.Select(x => x.ToScriptType()).ToArray(),
                _script,
                Scope,
                default(Text.TextSpan)
            );
        }

        public IEnumerator EvaluateCoroutine(BoundScript e, string functionName, object[] parameters)
        {
            if (!Scope.TryGet(functionName, out ScriptType function) ||
                function.Type != Type.Function)
            {
                throw new System.ArgumentException("Function '" + functionName + "' could not be found");
            }

            var scriptFunction = (ScriptFunction.ScriptRuntimeFunction)function;
            // The coroutine check comes before overload selection, so a non-coroutine function
            // fails even when its arguments match.
            if (!scriptFunction.IsCoroutine)
            {
                throw new EvaluationException(_script.FileName, "Function with name '" + functionName + "' is not a coroutine, and can't be executed as such.", e.Span);
            }
            ScriptFunction.ScriptRuntimeFunction.ScriptRuntimeFunctionOption validOption = scriptFunction.GetValidOption(parameters);
            if (validOption == null)
            {
                if (parameters == null)
                {
                    throw new EvaluationException(_script.FileName, "No function found with name '" + functionName + "' and no parameters.", e.Span);
                }

                throw new EvaluationException(_script.FileName, "No function found with name '" + functionName + "' and available parameters " +
                                                                string.Join(", ", parameters.Select(x => x.GetType().Name ?? "")), e.Span);
            }

            // The enumerator is returned as is; Script.EvaluateFunctionCoroutine converts what it
            // yields.
            return validOption.RunCoroutine(
                _diagnostics,
                parameters?.Select(x => x.ToScriptType()).ToArray(),
                _script,
                Scope,
                default(Text.TextSpan)
            );
        }
    }
}

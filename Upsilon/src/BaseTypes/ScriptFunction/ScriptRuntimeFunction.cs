/*
 * Runs a script-defined function that may hold several definitions, each one a
 * ScriptRuntimeFunctionOption. A call picks the first option whose parameter count equals the
 * argument count and whose parameter types each accept the matching argument. That option's block
 * then runs in a fresh call scope over the scope it captured, with every parameter bound as a
 * local. Run and RunCoroutine share this selection through GetOptionOrThrow, which throws
 * EvaluationException when no option fits. Hosts can probe the options with the object[] overload,
 * which converts each argument to a script value first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Upsilon.Binder;
using Upsilon.Evaluator;
using Upsilon.Exceptions;
using Upsilon.Text;

namespace Upsilon.BaseTypes.ScriptFunction
{
    /// <summary>
    /// A function written in script. Each definition of its name is an option; a call runs the option that
    /// fits the arguments.
    /// </summary>
    internal class ScriptRuntimeFunction : ScriptFunction
    {
        /// <summary>
        /// The list is stored as passed, and AddOption appends to it. Its order decides which
        /// fitting option wins.
        /// </summary>
        public ScriptRuntimeFunction(List<ScriptRuntimeFunctionOption> options, bool isCoroutine) : base(isCoroutine)
        {
            Options = options;
        }

        public List<ScriptRuntimeFunctionOption> Options { get; }

        public void AddOption(ScriptRuntimeFunctionOption option)
        {
            Options.Add(option);
        }

        public ScriptRuntimeFunctionOption GetValidOption(object[] hostArguments)
        {
            // A null argument array counts as zero arguments, so only an option with no parameters
            // can match.
            return GetValidOption((hostArguments ?? new object[0]).Select(x => x.ToScriptType()).ToArray());
        }

        private ScriptRuntimeFunctionOption GetValidOption(ScriptType[] arguments)
        {
            // Because the lengths are checked equal first, Zip pairs every parameter with exactly
            // one argument.
            return Options.FirstOrDefault(option => option.Parameters.Length == arguments.Length &&
                option.Parameters.Zip(arguments, (parameter, argument) =>
                {
                    var type = parameter.VariableSymbol.TypeContainer.Type;
                    // Parameters typed Unknown or Nil accept any argument. Otherwise the
                    // parameter's flags must contain the argument's type, so Number|String accepts
                    // a Number. An argument of type Unknown (0) always passes, since HasFlag(0) is
                    // true.
                    return type == BaseTypes.Type.Unknown || type == BaseTypes.Type.Nil ||
                           type.HasFlag(argument.Type.Type);
                }).All(x => x));
        }

        private ScriptRuntimeFunctionOption GetOptionOrThrow(ScriptType[] variables, Script script, TextSpan span)
        {
            return GetValidOption(variables) ?? throw new EvaluationException(script.FileName,
                $"No function option takes the parameter types {string.Join(", ", variables.Select(x => x.Type))}", span);
        }

        public override ScriptType Run(Diagnostics diagnostics, ScriptType[] variables, Script script,
            EvaluationScope scope, TextSpan span)
        {
            return GetOptionOrThrow(variables, script, span).Run(diagnostics, variables, script, scope, span);
        }

        public override IEnumerator RunCoroutine(Diagnostics diagnostics, ScriptType[] variables, Script script,
            EvaluationScope scope, TextSpan span)
        {
            return GetOptionOrThrow(variables, script, span).RunCoroutine(diagnostics, variables, script, scope, span);
        }

        internal class ScriptRuntimeFunctionOption
        {
            public ScriptRuntimeFunctionOption(ImmutableArray<BoundVariableSymbol> parameters, BoundBlockStatement block,
                EvaluationScope scope)
            {
                Parameters = parameters;
                Block = block;
                Scope = scope;
            }

            public ImmutableArray<BoundVariableSymbol> Parameters { get; }
            public BoundBlockStatement Block { get; }

            /// <summary>
            /// The scope the function was created in; each call runs in a new scope over it.
            /// </summary>
            public EvaluationScope Scope { get; }

            private EvaluationScope CreateCallScope(ScriptType[] variables)
            {
                var callScope = new EvaluationScope(Scope);
                // Indexing variables[i] is in range because the option was chosen with equal
                // parameter and argument counts.
                for (var i = 0; i < Parameters.Length; i++)
                    callScope.CreateLocal(Parameters[i].VariableSymbol, variables[i]);
                return callScope;
            }

            public ScriptType Run(Diagnostics diagnostics, ScriptType[] variables, Script script,
                EvaluationScope scope, TextSpan span)
            {
                // A fresh state per call keeps one call's return value from leaking into another.
                // A block that ends without a return leaves ReturnValue null, and the call then
                // yields ScriptNull.
                var state = new EvaluationState {Script = script};
                Block.Evaluate(CreateCallScope(variables), diagnostics, ref state);
                return state.ReturnValue ?? new ScriptNull();
            }

            public IEnumerator RunCoroutine(Diagnostics diagnostics, ScriptType[] variables, Script script,
                EvaluationScope scope, TextSpan span)
            {
                var state = new EvaluationState {Script = script};
                // The coroutine form builds the same call scope and hands back the block's
                // enumerator for the caller to step.
                return Block.EvaluateCoroutine(CreateCallScope(variables), diagnostics, state);
            }
        }
    }
}

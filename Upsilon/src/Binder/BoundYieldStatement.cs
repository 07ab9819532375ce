/*
 * Handles `yield` in a script. Outside a coroutine it raises a runtime error. Inside one, it
 * either passes on every value yielded by a called coroutine function, or evaluates its expression
 * and yields that result once.
 */
using System;
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.ScriptFunction;
using Upsilon.Evaluator;
using Upsilon.Exceptions;
using Upsilon.Text;

namespace Upsilon.Binder
{
    public class BoundYieldStatement : BoundStatement
    {
        public BoundExpression Expression { get; }

        public BoundYieldStatement(BoundExpression expression, TextSpan span) : base(span)
        {
            Expression = expression;
        }

        public override BoundKind Kind => BoundKind.BoundYieldStatement;

        public override IEnumerable<BoundNode> GetChildren()
        {
            yield return Expression;
        }

        /// <summary>
        /// Eager evaluation means no coroutine is driving this code, so the error reports the
        /// script line where the yield appears.
        /// </summary>
        internal override void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
        {
            throw new ScriptRuntimeException(
                state.Script.FileName,
                "Yielding in a function that's not executed as a coroutine is not possible.",
                Span,
                diagnostics.ScriptString.GetLine(Span.StartLine));
        }

        internal override System.Collections.IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state)
        {
            //Backwards compatibility code. Allows us to `yield FuncCoroutine()`.
            if(Expression.Kind == BoundKind.BoundFunctionCallExpression)
            {
                BoundFunctionCallExpression functionCall = (BoundFunctionCallExpression)Expression;
                // Only the callee is evaluated at first; its arguments are evaluated only once it
                // turns out to be a coroutine.
                var variable = functionCall.Identifier.Evaluate(scope, diagnostics, ref state);
                // A callee that is not a ScriptFunction raises an error at the callee's span.
                if (!(variable is ScriptFunction function))
                    throw new EvaluationException(state.Script.FileName, "Variable is not a function.", functionCall.Identifier.Span);
                if (function.IsCoroutine)
                {
                    List<ScriptType> parameters = new List<ScriptType>();
                    foreach (BoundExpression exp in functionCall.Parameters)
                        parameters.Add(exp.Evaluate(scope, diagnostics, ref state));

                    // Arguments are evaluated left to right, and the coroutine's values are
                    // forwarded until it finishes. Nothing else is yielded after that.
                    var coroutine = function.RunCoroutine(diagnostics, parameters.ToArray(), state.Script, scope, Span);
                    while (coroutine.MoveNext())
                    {
                        yield return coroutine.Current;
                    }
                    yield break;
                }
            }            
            
            // Any other expression, including a call to a function that is not a coroutine, is
            // evaluated in full and yielded as one value.
            ScriptType result = Expression.Evaluate(scope, diagnostics, ref state);
            yield return result;
        }
    }
}

/*
 * Repeats a block while a condition evaluates to a true ScriptBoolean. It gives the loop its own
 * scope and state, so break stays inside the loop and only a return is copied to the caller. The
 * coroutine form passes on each value the body yields before it checks the flags.
 */
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.Binder
{
    internal class BoundWhileStatement : BoundStatement
    {
        public BoundExpression Condition { get; }
        public BoundStatement Block { get; }

        public BoundWhileStatement(BoundExpression condition, BoundStatement block, TextSpan span) : base(span)
        {
            Condition = condition;
            Block = block;
        }

        public override BoundKind Kind => BoundKind.BoundWhileStatement;

        public override IEnumerable<BoundNode> GetChildren()
        {
            yield return Condition;
            yield return Block;
        }

        internal override void Evaluate(EvaluationScope outerScope, Diagnostics diagnostics, ref EvaluationState outerState)
        {
            // One child scope and state serve every iteration, and both are created before the
            // condition is first evaluated.
            EvaluationScope scope = new EvaluationScope(outerScope);
            EvaluationState state = new EvaluationState
            {
                Script = outerState.Script
            };
            // The condition is re-evaluated before each pass, including the first, so a false
            // start runs the body zero times.
            while ((ScriptBoolean)Condition.Evaluate(scope, diagnostics, ref state))
            {
                Block.Evaluate(scope, diagnostics, ref state);
                // Either flag ends the loop. Only Returned, with its value, is copied out;
                // HasBroken is dropped, so break leaves just this loop.
                if (state.HasBroken || state.Returned)
                {
                    if (state.Returned)
                    {
                        outerState.Returned = true;
                        outerState.ReturnValue = state.ReturnValue;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// This mirrors Evaluate, but it drains the body's coroutine on each pass and re-yields
        /// every value before checking the break and return flags.
        /// </summary>
        internal override System.Collections.IEnumerator EvaluateCoroutine(EvaluationScope outerScope, Diagnostics diagnostics, EvaluationState outerState)
        {
            EvaluationScope innerScope = new EvaluationScope(outerScope);
            EvaluationState innerState = new EvaluationState
            {
                Script = outerState.Script
            };
            while ((ScriptBoolean)Condition.Evaluate(innerScope, diagnostics, ref innerState))
            {
                var coroutine = Block.EvaluateCoroutine(innerScope, diagnostics, innerState);
                while (coroutine.MoveNext())
                {
                    yield return coroutine.Current;
                }
                if (innerState.HasBroken || innerState.Returned)
                {
                    if (innerState.Returned)
                    {
                        outerState.Returned = true;
                        outerState.ReturnValue = innerState.ReturnValue;
                    }
                    break;
                }
            }
        }
    }
}

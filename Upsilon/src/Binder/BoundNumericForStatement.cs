/*
 * Runs a counting loop over whole numbers, from a start to a stop value with a fixed step,
 * inclusive at both ends. Each run gets its own scope and state, so the loop variable and any
 * break stay inside the loop. Only a return is passed on to the caller's state. The coroutine form
 * follows the same steps and passes on every value the body yields.
 */
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.Number;
using Upsilon.Binder.VariableSymbols;
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.Binder
{
    public class BoundNumericForStatement : BoundStatement
    {
        public VariableSymbol Variable { get; }
        public BoundExpression BoundStart { get; }
        public BoundExpression BoundStop { get; }
        public BoundExpression BoundStep { get; }
        public BoundBlockStatement Block { get; }

        public BoundNumericForStatement(VariableSymbol variable, BoundExpression boundStart, BoundExpression boundStop, BoundExpression boundStep, BoundBlockStatement block, TextSpan span) : base(span)
        {
            Variable = variable;
            BoundStart = boundStart;
            BoundStop = boundStop;
            BoundStep = boundStep;
            Block = block;
        }

        public override BoundKind Kind => BoundKind.BoundNumericForStatement;

        public override IEnumerable<BoundNode> GetChildren()
        {
            yield return BoundStart;
            yield return BoundStop;
            yield return BoundStep;
            yield return Block;
        }

        internal override void Evaluate(EvaluationScope outerScope, Diagnostics diagnostics, ref EvaluationState outerState)
        {
            // The child scope keeps the loop variable from leaking into, or overwriting, the
            // enclosing scope.
            EvaluationScope scope = new EvaluationScope(outerScope);
            // A fresh state means a break inside the body stops only this loop; HasBroken is never
            // copied out to the caller.
            EvaluationState state = new EvaluationState
            {
                Script = outerState.Script
            };

            // The start, stop and step values are cast straight to ScriptNumberLong, so a value of
            // any other type throws InvalidCastException.
            // The loop counts a copy of the start value, so the start expression's own value (a
            // literal's, say) stays as it is for the next run of the loop.
            ScriptNumberLong start = new ScriptNumberLong(((ScriptNumberLong) BoundStart.Evaluate(scope, diagnostics, ref state)).Value);
            // The loop variable is bound to the very object the for-header increments, so the body
            // sees each new value without a rebind.
            scope.CreateLocal(Variable, start);

            // The stop and step are evaluated once, after the loop variable exists, and are not
            // re-read between iterations.
            ScriptNumberLong stop = (ScriptNumberLong) BoundStop.Evaluate(scope, diagnostics, ref state);

            // With no step expression the count goes up by 1; `for i = 1, 3` runs with i = 1, 2,
            // 3.
            long step = 1;
            if (BoundStep != null)
            {
                ScriptNumberLong stepVal = (ScriptNumberLong)BoundStep.Evaluate(scope, diagnostics, ref state);
                step = stepVal.Value;
            }

            // A positive step runs while the counter is at most stop: from 1 to 6 in steps of 2
            // gives 1, 3, 5. A step of zero matches neither branch, so the body never runs.
            if (step > 0)
            {
                for (; start.Value <= stop.Value; start.Value += step)
                {
                    Block.Evaluate(scope, diagnostics, ref state);
                    // Break is checked before return, and the loop stops on whichever flag is set.
                    if (state.HasBroken)
                    {
                        break;
                    }
                    // A return ends the loop and is copied to the caller's state, so enclosing
                    // statements and the function call see it.
                    if (state.Returned)
                    {
                        outerState.Returned = true;
                        outerState.ReturnValue = state.ReturnValue;
                        return;
                    }
                }
            }
            else if (step < 0)
            {
                // A negative step counts down while the counter is at least stop: from 5 to 1 in
                // steps of -2 gives 5, 3, 1.
                for (; start.Value >= stop.Value; start.Value += step)
                {
                    Block.Evaluate(scope, diagnostics, ref state);
                    if (state.HasBroken)
                    {
                        break;
                    }
                    if (state.Returned)
                    {
                        outerState.Returned = true;
                        outerState.ReturnValue = state.ReturnValue;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// This repeats the eager evaluation step for step, but it drains the body's coroutine on
        /// each pass and re-yields every value before it checks the break and return flags.
        /// </summary>
        internal override System.Collections.IEnumerator EvaluateCoroutine(EvaluationScope outerScope, Diagnostics diagnostics, EvaluationState outerState)
        {
            EvaluationScope innerScope = new EvaluationScope(outerScope);
            EvaluationState innerState = new EvaluationState
            {
                Script = outerState.Script
            };

            ScriptNumberLong startVal = new ScriptNumberLong(((ScriptNumberLong)BoundStart.Evaluate(innerScope, diagnostics, ref innerState)).Value);
            innerScope.CreateLocal(Variable, startVal);

            ScriptNumberLong stopVal = (ScriptNumberLong)BoundStop.Evaluate(innerScope, diagnostics, ref innerState);

            long step = 1;
            if (BoundStep != null)
            {
                ScriptNumberLong stepVal = (ScriptNumberLong)BoundStep.Evaluate(innerScope, diagnostics, ref innerState);
                step = stepVal.Value;
            }

            if (step > 0)
            {
                for (; startVal.Value <= stopVal.Value; startVal.Value += step)
                {
                    var coroutine = Block.EvaluateCoroutine(innerScope, diagnostics, innerState);
                    // The body's yields are passed through one by one, so a caller resuming this
                    // loop resumes inside the body.
                    while (coroutine.MoveNext())
                    {
                        yield return coroutine.Current;
                    }
                    if (innerState.HasBroken)
                    {
                        break;
                    }
                    if (innerState.Returned)
                    {
                        outerState.Returned = true;
                        outerState.ReturnValue = innerState.ReturnValue;
                        yield break;
                    }
                }
            }
            else if (step < 0)
            {
                for (; startVal.Value >= stopVal.Value; startVal.Value += step)
                {
                    var coroutine = Block.EvaluateCoroutine(innerScope, diagnostics, innerState);
                    while (coroutine.MoveNext())
                    {
                        yield return coroutine.Current;
                    }
                    if (innerState.HasBroken)
                    {
                        break;
                    }
                    if (innerState.Returned)
                    {
                        outerState.Returned = true;
                        outerState.ReturnValue = innerState.ReturnValue;
                        yield break;
                    }
                }
            }
        }
    }
}

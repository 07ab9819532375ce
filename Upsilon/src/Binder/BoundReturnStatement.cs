/*
 * Evaluates an optional return value, stores it in the evaluation state and sets the Returned
 * flag. Enclosing loops and calls read that flag to stop and copy the value outward. The coroutine
 * form does the same and yields nothing.
 */
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.Binder
{
    public class BoundReturnStatement : BoundStatement
    {
        public BoundReturnStatement(BoundExpression expression, TextSpan span) : base(span)
        {
            Expression = expression;
        }

        public BoundExpression Expression { get; }

        public override BoundKind Kind => BoundKind.BoundReturnStatement;

        public override IEnumerable<BoundNode> GetChildren()
        {
            yield return Expression;
        }

        internal override void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
        {
            // A bare return has no expression and leaves ReturnValue null. The value is stored
            // before the flag is set.
            state.ReturnValue = Expression?.Evaluate(scope, diagnostics, ref state);
            state.Returned = true;
        }

        internal override System.Collections.IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state)
        {
            // This mirrors Evaluate. Enclosing coroutine loops check the flag on this state only
            // after this enumerator finishes, which happens at once.
            state.ReturnValue = Expression?.Evaluate(scope, diagnostics, ref state);
            state.Returned = true;
            yield break;
        }
    }
}

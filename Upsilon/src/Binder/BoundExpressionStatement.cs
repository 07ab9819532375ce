/*
 * Wraps an expression as a statement: it evaluates the expression and stores the result in the
 * state's LastValue, where a table constructor picks up positional entries.
 */
using System.Collections.Generic;
using Upsilon.Evaluator;
using UText = Upsilon.Text;
using Upsilon.BaseTypes;
using System.Collections;

namespace Upsilon.Binder
{
	public class BoundExpressionStatement : BoundStatement
	{
		public BoundExpression Expression { get; }

		public override BoundKind Kind => BoundKind.BoundExpressionStatement;

		public override IEnumerable<BoundNode> GetChildren()
		{
			yield return Expression;
		}

		public BoundExpressionStatement(BoundExpression expression, UText.TextSpan span)
			: base(span)
		{
			Expression = expression;
		}

		internal override void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			var result = Expression.Evaluate(scope, diagnostics, ref state);
			state.LastValue = result;
		}

		internal override IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state)
		{
			// The expression is evaluated synchronously on the first MoveNext, so this coroutine
			// never yields a value.
			var value = Expression.Evaluate(scope, diagnostics, ref state);
			state.LastValue = value;
			yield break;
		}
	}
}

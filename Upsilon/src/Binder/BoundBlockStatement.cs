/*
 * Runs a sequence of bound statements in order, either in one pass or as a coroutine that passes
 * on every value its children yield. Both paths give each child the same scope and evaluation
 * state, and both stop early once a child sets the returned or broken flag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using Upsilon.Evaluator;
using UText = Upsilon.Text;

namespace Upsilon.Binder
{
	public class BoundBlockStatement : BoundStatement
	{
		public BoundBlockStatement(ImmutableArray<BoundStatement> statements, UText.TextSpan span)
			: base(span)
		{
			Statements = statements;
		}

		public override BoundKind Kind => BoundKind.BoundBlockStatement;

		public override IEnumerable<BoundNode> GetChildren()
		{
			return Statements;
		}

		public ImmutableArray<BoundStatement> Statements { get; }

		internal override void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			foreach (var statement in Statements)
			{
				statement.Evaluate(scope, diagnostics, ref state);
				// Stops after a return or break so later statements don't run; the flag stays set
				// in the shared state for an enclosing loop to read.
				if (state.Returned) return;
				if (state.HasBroken) return;
			}
		}

		internal override IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state)
		{
			foreach (var statement in Statements)
			{
				var coroutine = statement.EvaluateCoroutine(scope, diagnostics, state);
				// A child that gives no coroutine is logged as an error against its own span and
				// skipped, and the block goes on with the next statement.
				if(coroutine == null)
				{
					diagnostics.LogError("Can't evaluate a statement, it returned nil.", statement.Span);
					continue;
				}
				while (coroutine.MoveNext())
				{
					yield return coroutine.Current;
				}
				if (state.Returned) yield break;
				if (state.HasBroken) yield break;
			}
		}
	}
}

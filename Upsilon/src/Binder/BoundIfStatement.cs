/*
 * Evaluates an if/elseif/else chain. The condition is evaluated and cast to ScriptBoolean, and a
 * true value runs the block. Otherwise control passes to the next elseif node, which repeats the
 * test, or to the else statement. Each constructor sets at most one of NextElseIf and
 * ElseStatement, so the chain is a linked list that ends in at most one else. Branches run in the
 * caller's scope and state, so return and break flags set inside them reach the enclosing block.
 */
using System.Collections;
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.Evaluator;
using UText = Upsilon.Text;

namespace Upsilon.Binder
{
	public class BoundIfStatement : BoundStatement
	{
		public BoundIfStatement(BoundExpressionStatement condition, BoundBlockStatement block, UText.TextSpan span) : base(span)
		{
			Condition = condition;
			Block = block;
		}

		public BoundIfStatement(BoundExpressionStatement condition, BoundBlockStatement block, BoundElseStatement elseStatement, UText.TextSpan span) : base(span)
		{
			Condition = condition;
			Block = block;
			ElseStatement = elseStatement;
		}

		public BoundIfStatement(BoundExpressionStatement condition, BoundBlockStatement block, BoundIfStatement nextElseIf, UText.TextSpan span) : base(span)
		{
			Condition = condition;
			Block = block;
			NextElseIf = nextElseIf;
		}

		public override BoundKind Kind => BoundKind.BoundIfStatement;

		public override IEnumerable<BoundNode> GetChildren()
		{
			yield return Condition;
			yield return Block;

			// Only the links that are set are reported as children, so position searches never
			// meet a null here.
			if (NextElseIf != null) yield return NextElseIf;
			if (ElseStatement != null) yield return ElseStatement;
		}

		public BoundExpressionStatement Condition { get; }
		public BoundBlockStatement Block { get; }
		public BoundIfStatement NextElseIf { get; }
		public BoundElseStatement ElseStatement { get; }

		internal override void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			var cond = Condition.Expression.Evaluate(scope, diagnostics, ref state);
			if ((ScriptBoolean)cond)
			{
				Block.Evaluate(scope, diagnostics, ref state);
			}
			else if (NextElseIf != null)
			{
				NextElseIf.Evaluate(scope, diagnostics, ref state);
			}
			else ElseStatement?.Evaluate(scope, diagnostics, ref state);
		}

		internal override IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state)
		{
			var cond = Condition.Expression.Evaluate(scope, diagnostics, ref state);
			// The branch is stepped through here, so its yields reach the caller as our own.
			IEnumerator branch = null;
			if ((ScriptBoolean)cond)
				branch = Block.EvaluateCoroutine(scope, diagnostics, state);
			else if (NextElseIf != null)
				branch = NextElseIf.EvaluateCoroutine(scope, diagnostics, state);
			else if (ElseStatement != null)
				branch = ElseStatement.EvaluateCoroutine(scope, diagnostics, state);
			// With a false condition and neither an elseif nor an else, branch stays null and the
			// coroutine ends without yielding.
			while (branch != null && branch.MoveNext())
				yield return branch.Current;
		}
	}
}

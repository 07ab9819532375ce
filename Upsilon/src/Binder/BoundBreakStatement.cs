/*
 * Gives a break statement its run-time effect in both plain and coroutine evaluation by setting
 * HasBroken on the state, leaving scope and diagnostics untouched.
 */
using System.Collections;
using System.Collections.Generic;
using Upsilon.Evaluator;
using UText = Upsilon.Text;

namespace Upsilon.Binder
{
	/// <summary>
	/// Only sets the flag; blocks and loops further up react to it.
	/// </summary>
	public class BoundBreakStatement : BoundStatement
	{
		public BoundBreakStatement(UText.TextSpan span)
			: base(span)
		{
		}

		public override BoundKind Kind => BoundKind.BoundBreakStatement;

		public override IEnumerable<BoundNode> GetChildren()
		{
			yield break;
		}

		internal override void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			state.HasBroken = true;
		}

		internal override IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state)
		{
			// The flag is set on the first MoveNext, and the iterator then ends without yielding a
			// step.
			state.HasBroken = true;
			yield break;
		}
	}
}

/*
 * Represents an expression the binder could not make sense of, carrying only its source span. It
 * reports no children and an unknown value type.
 */
using System;
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.Evaluator;
using Upsilon.Parser;
using Upsilon.Text;
using Type = Upsilon.BaseTypes.Type;

namespace Upsilon.Binder
{
	public class BoundBadExpression : BoundExpression
	{
		public BoundBadExpression(TextSpan span)
		  : base(span)
		{
		}

		public override BoundKind Kind
		{
			get { return BoundKind.BoundBadExpression; }
		}

		public override IEnumerable<BoundNode> GetChildren()
		{
			yield break;
		}

		public override TypeContainer ValueType
		{
			get { return Type.Unknown; }
		}

		internal override ScriptType Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			// Evaluating always throws, so any tree containing this node fails at the point this
			// node is reached.
			throw new Exception("Can't evaluate bad syntax.");
		}
	}
}

/*
 * Holds a constant value built by the binder. Each evaluation returns that same ScriptType object,
 * and the value type is read from the value's own Type.
 */
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.Evaluator;
using UText = Upsilon.Text;

namespace Upsilon.Binder
{
	public class BoundLiteralExpression : BoundExpression
	{
		public BoundLiteralExpression(ScriptType value, UText.TextSpan span)
			: base(span)
		{
			Value = value;
		}

		public override BoundKind Kind => BoundKind.BoundLiteralExpression;

		public override IEnumerable<BoundNode> GetChildren()
		{
			// A literal has no child nodes, so position searches end at it.
			yield break;
		}

		public override TypeContainer ValueType => Value.Type;

		internal override ScriptType Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			return Value;
		}

		public ScriptType Value { get; }
	}
}

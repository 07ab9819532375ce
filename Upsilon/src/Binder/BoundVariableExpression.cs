/*
 * Reads a variable by handing both evaluation and the static value type to the wrapped
 * BoundVariableSymbol.
 */
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.Evaluator;
using UText = Upsilon.Text;

namespace Upsilon.Binder
{
	public class BoundVariableExpression : BoundExpression
	{
		public BoundVariableExpression(BoundVariableSymbol variable, UText.TextSpan span) : base(span)
		{
			Variable = variable;
		}

		public BoundVariableSymbol Variable { get; }
		public override BoundKind Kind => BoundKind.VariableExpression;

		/// <summary>
		/// The symbol is this node's only child, so position searches can reach the symbol under
		/// the cursor.
		/// </summary>
		public override IEnumerable<BoundNode> GetChildren()
		{
			yield return Variable;
		}

		public override TypeContainer ValueType => Variable.ValueType;

		internal override ScriptType Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			return Variable.Evaluate(scope, diagnostics, ref state);
		}
	}
}

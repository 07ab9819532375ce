/*
 * Base of every bound expression: it has a source span, a static value type, and evaluates in a
 * scope.
 */
using Upsilon.Binder;
using Upsilon.BaseTypes;
using Upsilon.Evaluator;
using Upsilon.Text;

namespace Upsilon.Binder
{
	public abstract class BoundExpression : BoundNode
	{
		public abstract TypeContainer ValueType { get; }

		internal abstract ScriptType Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state);

		protected BoundExpression(TextSpan span)
			: base(span)
		{
		}
	}
}

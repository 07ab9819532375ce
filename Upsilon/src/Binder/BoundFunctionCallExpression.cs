/*
 * Evaluates a call by evaluating its callee, then each argument in order, and running the
 * resulting function with them.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.ScriptFunction;
using Upsilon.Evaluator;
using Upsilon.Exceptions;
using Upsilon.Text;

namespace Upsilon.Binder
{
	public class BoundFunctionCallExpression : BoundExpression
	{
		public BoundExpression Identifier { get; }

		public ImmutableArray<BoundExpression> Parameters { get; }

		public BoundFunctionCallExpression(BoundExpression identifier, ImmutableArray<BoundExpression> parameters, TextSpan span, TypeContainer type)
		  : base(span)
		{
			this.Identifier = identifier;
			this.Parameters = parameters;
			this.ValueType = type;
		}

		public override BoundKind Kind
		{
			get { return BoundKind.BoundFunctionCallExpression; }
		}

		public override IEnumerable<BoundNode> GetChildren()
		{
			yield return Identifier;

			foreach (var parameter in Parameters)
				yield return parameter;
		}

		public override TypeContainer ValueType { get; }

		internal override ScriptType Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			var func = Identifier.Evaluate(scope, diagnostics, ref state);

			// The callee is checked before any argument is evaluated, so a non-function value
			// throws without running argument side effects.
			if (!(func is ScriptFunction f))
			{
				throw new EvaluationException(state.Script.FileName, "Variable is not a function.", Identifier.Span);
			}

			List<ScriptType> parameters = new List<ScriptType>();

			// Arguments are evaluated left to right in the caller's scope.
			foreach (var parameter in Parameters)
			{
				parameters.Add(parameter.Evaluate(scope, diagnostics, ref state));
			}

			// The call's span goes to the function so errors raised inside can point at this call.
			return f.Run(diagnostics, parameters.ToArray(), state.Script, scope, Span);
		}
	}
}

/*
 * Evaluates a dot member access such as a.b, whose member name is a fixed string and whose value
 * type comes from the binder. The target expression is evaluated first and then checked in order
 * for nil, for lacking IIndexable and for an Unknown type. Each failed check throws an
 * EvaluationException carrying this node's span. Only a value that passes all three checks is
 * asked for the member.
 */
using System;
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.ScriptFunction;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.Evaluator;
using Upsilon.Exceptions;
using Upsilon.Text;

namespace Upsilon.Binder
{
	public class BoundFullStopIndexExpression : BoundExpression
	{
		public BoundExpression Expression { get; }
		public string Index { get; }

		public BoundFullStopIndexExpression(BoundExpression expression, string index, TypeContainer type, TextSpan span)
			: base(span)
		{
			Expression = expression;
			Index = index;
			ValueType = type;
		}

		public override BoundKind Kind => BoundKind.BoundFullstopIndexExpression;

		public override IEnumerable<BoundNode> GetChildren()
		{
			yield return Expression;
		}

		public override TypeContainer ValueType { get; }

		internal override ScriptType Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			var expression = Expression.Evaluate(scope, diagnostics, ref state);


			if (expression.Type == BaseTypes.Type.Nil)
			{
				throw new EvaluationException(state.Script.FileName, "Nil variable can't be indexed", Span);
			}


			if (expression is IIndexable indexable == false)
			{
				throw new EvaluationException(state.Script.FileName, $"Variable of type '{expression.Type}' is not indexable.", Span);
			}



			if (expression.Type == BaseTypes.Type.Unknown)
			{
				throw new EvaluationException(state.Script.FileName, $"Variable of type '{expression.Type}' is not a registered type, and can't be indexed.", Span);
			}

			var currentScope = scope;
			// A value that owns a scope has that scope passed to Get instead of the caller's, so
			// the member lookup resolves against the indexed object's own variables.
			if (expression is IScopeOwner scopeOwner)
			{
				currentScope = scopeOwner.EvaluationScope;
			}
			// The member name is turned into a script value, the same kind of key
			// BoundIndexExpression passes after evaluating its index.
			return indexable.Get(diagnostics, Span, Index.ToScriptType(), currentScope);
		}
	}
}

/*
 * Evaluates a bracket index such as t[k]. The indexed value is evaluated first and checked for
 * nil, for lacking IIndexable and for an Unknown type, each check raising an EvaluationException
 * at this node's span. Only then is the index expression evaluated and passed to Get with the
 * scope to search.
 */
using System.Collections.Generic;
using Upsilon.Binder.VariableSymbols;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.Evaluator;
using Upsilon.Exceptions;
using Upsilon.Text;

namespace Upsilon.Binder
{
	public class BoundIndexExpression : BoundExpression
	{
		public BoundIndexExpression(BoundExpression identifier, BoundExpression index, TypeContainer type, TextSpan span)
			: base(span)
		{
			Identifier = identifier;
			Index = index;
			ValueType = type;
		}

		public BoundExpression Identifier { get; }
		public BoundExpression Index { get; }
		public override BoundKind Kind => BoundKind.BoundIndexExpression;

		public override IEnumerable<BoundNode> GetChildren()
		{
			yield return Identifier;
			yield return Index;
		}

		public override TypeContainer ValueType { get; }

		internal override ScriptType Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			ScriptType indexedValue = Identifier.Evaluate(scope, diagnostics, ref state);

			if (indexedValue.Type == BaseTypes.Type.Nil)
			{
				throw new EvaluationException(state.Script.FileName, "Nil variable can't be indexed", Span);
			}

			if (indexedValue is IIndexable indexable == false)
			{
				throw new EvaluationException(state.Script.FileName, $"Variable of type '{indexedValue.Type}' is not indexable.", Span);
			}


			var currentScope = scope;
			// A scope owner supplies its own scope to Get, but the index expression is still
			// evaluated in the caller's scope, so in t[x] the x is read where the expression
			// appears.
			if (indexedValue is IScopeOwner scopeOwner)
			{
				currentScope = scopeOwner.EvaluationScope;
			}

			if (indexedValue.Type == BaseTypes.Type.Unknown)
			{
				throw new EvaluationException(state.Script.FileName, $"Variable of type '{indexedValue.Type}' is not a registered type, and can't be indexed.", Span);
			}

			// The index is evaluated after all the checks, so a nil or non-indexable target throws
			// before any effect of the index expression happens.
			var indexValue = Index.Evaluate(scope, diagnostics, ref state);
			return indexable.Get(diagnostics, Span, indexValue, currentScope);
		}
	}
}

/*
 * Evaluates a function literal into a runtime function value. Each evaluation builds a new
 * function object holding the parameters, the body and the scope that was current when the literal
 * was evaluated, wrapped as its single option. The value type is always Function, whatever the
 * declared return type.
 */
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.ScriptFunction;
using Upsilon.Evaluator;
using System.Collections.Generic;
using System.Collections.Immutable;
using Upsilon.Text;

namespace Upsilon.Binder
{
	public class BoundFunctionExpression : BoundExpression, IBoundNodeScopeOwner
	{
		public ImmutableArray<BoundVariableSymbol> Parameters { get; }

		/// <summary>
		/// Block and Scope are settable, so the binder can fill them in after the node is created.
		/// </summary>
		public BoundBlockStatement Block { get; set; }

		public BoundScope Scope { get; set; }

		public TypeContainer ReturnType { get; }

		public bool IsCoroutine { get; }

		public BoundFunctionExpression(ImmutableArray<BoundVariableSymbol> parameters, BoundBlockStatement block, TextSpan span, BoundScope scope, TypeContainer returnType, bool isCoroutine)
			: base(span)
		{
			this.Parameters = parameters;
			this.Block = block;
			this.Scope = scope;
			this.ReturnType = returnType;
			this.IsCoroutine = isCoroutine;
		}

		public override BoundKind Kind
		{
			get { return BoundKind.BoundFunctionExpression; }
		}

		public override IEnumerable<BoundNode> GetChildren()
		{
			foreach (var parameter in Parameters)
				yield return parameter;

			yield return Block;
		}

		public override TypeContainer ValueType
		{
			get { return Type.Function; }
		}

		internal override ScriptType Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			// The scope passed to Evaluate is stored with the body, so the body runs against the
			// scope in which the function was created.
			var option = new ScriptRuntimeFunction.ScriptRuntimeFunctionOption(Parameters, Block, scope);

			return new ScriptRuntimeFunction(new List<ScriptRuntimeFunction.ScriptRuntimeFunctionOption>()
			{
				option
			}, IsCoroutine);
		}
	}
}

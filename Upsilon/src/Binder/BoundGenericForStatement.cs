/*
 * Runs a generic for loop over any value implementing IIterable. Each item the enumerator produces
 * must be a table, and its entries at 0 and 1 are bound as locals to the loop variables. The body
 * runs in an inner scope with its own evaluation state. A break ends only this loop, while a
 * return is copied to the outer state. The coroutine version follows the same steps and passes on
 * every value the body yields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using Upsilon.Binder.VariableSymbols;
using Upsilon.BaseTypes;
using Upsilon.Evaluator;
using UText = Upsilon.Text;


namespace Upsilon.Binder
{
	public class BoundGenericForStatement : BoundStatement
	{
		public ImmutableArray<BoundVariableSymbol> Variables { get; }
		public BoundExpression BoundEnumerableExpression { get; }
		public BoundStatement Block { get; }

		public BoundGenericForStatement(ImmutableArray<BoundVariableSymbol> variables, BoundExpression boundEnumerableExpression, BoundStatement block, UText.TextSpan span) : base(span)
		{
			Variables = variables;
			BoundEnumerableExpression = boundEnumerableExpression;
			Block = block;
		}

		public override BoundKind Kind => BoundKind.BoundGenericForStatement;

		public override IEnumerable<BoundNode> GetChildren()
		{
			foreach (var variable in Variables)
			{
				yield return variable;
			}
			yield return BoundEnumerableExpression;
			yield return Block;
		}

		internal override void Evaluate(EvaluationScope outerScope, Diagnostics diagnostics, ref EvaluationState outerState)
		{
			// One inner scope, chained to the outer scope, serves every iteration, and the body's
			// block evaluates directly in it.
			var innerScope = new EvaluationScope(outerScope);

			// A separate state keeps the body's break flag and LastValue from reaching the caller;
			// only Script is carried over.
			var innerState = new EvaluationState
			{
				Script = outerState.Script
			};

			// The iterable is evaluated in the outer scope, so it can't see the loop variables.
			var enumeratorObject = BoundEnumerableExpression.Evaluate(outerScope, diagnostics, ref innerState);

			if (enumeratorObject is BaseTypes.ScriptTypeInterfaces.IIterable iterable == false)
			{
				throw new Exception($"Can't iterate over object with type '{enumeratorObject.Type}'");
			}

			// The using block disposes the enumerator whether the loop finishes, breaks or throws.
			using (var enumerator = iterable.GetScriptEnumerator())
			{

				while (enumerator.MoveNext())
				{
					var result = enumerator.Current;
					// A null item or a non-table item throws a plain Exception, not an
					// EvaluationException, so it carries no span.
					if (result == null)
					{
						throw new Exception("Can't assign result value of nothing to multiple values");
					}
					if (result.Type != BaseTypes.Type.Table)
					{
						throw new Exception($"Can't assign result value with type '{result.Type}' to multiple values");
					}

					var table = (SimpleScriptTable)result;

					// For an item {k, v}, k (converted by ToScriptType) goes to the first variable
					// and v to the second. A variable named _ gets no binding, and a loop with one
					// variable ignores entry 1.
					if (Variables[0].VariableSymbol.Name != "_") innerScope.CreateLocal(Variables[0].VariableSymbol, table[0].ToScriptType());
					if (Variables.Length > 1 && Variables[1].VariableSymbol.Name != "_") innerScope.CreateLocal(Variables[1].VariableSymbol, table[1]);


					Block.Evaluate(innerScope, diagnostics, ref innerState);

					// A return is copied up with its value so the enclosing function stops.
					// HasBroken stays in the inner state, so a break ends only this loop.
					if (innerState.HasBroken || innerState.Returned)
					{
						if (innerState.Returned)
						{
							outerState.Returned = true;
							outerState.ReturnValue = innerState.ReturnValue;
						}
						break;
					}
				}
			}
		}

		internal override IEnumerator EvaluateCoroutine(EvaluationScope outerScope, Diagnostics diagnostics, EvaluationState outerState)
		{
			var innerScope = new EvaluationScope(outerScope);

			var innerState = new EvaluationState
			{
				Script = outerState.Script
			};

			var enumeratorObject = BoundEnumerableExpression.Evaluate(outerScope, diagnostics, ref innerState);

			if (enumeratorObject is BaseTypes.ScriptTypeInterfaces.IIterable iterable == false)
			{
				throw new Exception($"Can't iterate over object with type '{enumeratorObject.Type}'");
			}

			using (var enumerator = iterable.GetScriptEnumerator())
			{

				while (enumerator.MoveNext())
				{
					var result = enumerator.Current;
					if (result == null)
					{
						throw new Exception("Can't assign result value of nothing to multiple values");
					}
					if (result.Type != BaseTypes.Type.Table)
					{
						throw new Exception($"Can't assign result value with type '{result.Type}' to multiple values");
					}

					var table = (SimpleScriptTable)result;

					if (Variables[0].VariableSymbol.Name != "_") innerScope.CreateLocal(Variables[0].VariableSymbol, table[0].ToScriptType());
					if (Variables.Length > 1 && Variables[1].VariableSymbol.Name != "_") innerScope.CreateLocal(Variables[1].VariableSymbol, table[1]);

					// Each yield from the body is passed on at once, so the caller sees the loop's
					// pauses as its own.
					var coroutine = Block.EvaluateCoroutine(innerScope, diagnostics, innerState);

					while (coroutine.MoveNext())
					{
						yield return coroutine.Current;
					}


					if (innerState.HasBroken || innerState.Returned)
					{
						if (innerState.Returned)
						{
							outerState.Returned = true;
							outerState.ReturnValue = innerState.ReturnValue;
						}
						break;
					}
				}
			}


		}
	}
}

/*
 * Binds a function declaration to a name. When the name already holds a runtime function, the new
 * function's first option is added to it as an extra overload rather than replacing it. Otherwise
 * the function is created as a local or assigned to the nearest scope, depending on the symbol's
 * Local flag.
 */
using System.Collections;
using System.Collections.Generic;
using UText = Upsilon.Text;
using Upsilon.Evaluator;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.ScriptFunction;
using Upsilon.Binder.VariableSymbols;

namespace Upsilon.Binder
{
	public class BoundFunctionAssignmentStatement : BoundStatement
	{
		public VariableSymbol Variable { get; }
		public BoundFunctionExpression Func { get; }

		public BoundFunctionAssignmentStatement(VariableSymbol variable, BoundFunctionExpression func, UText.TextSpan span)
			: base(span)
		{
			Variable = variable;
			Func = func;
		}

		public override BoundKind Kind => BoundKind.BoundFunctionAssignmentStatement;

		public override IEnumerable<BoundNode> GetChildren()
		{
			yield return Func;
		}

		internal override void Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			// The bound function expression is cast directly to ScriptRuntimeFunction, whose
			// Options list supplies the overload added below.
			var function = (ScriptRuntimeFunction)Func.Evaluate(scope, diagnostics, ref state);

			if (Variable.Local)
			{
				// A local declaration checks only the current scope's own dictionary, so a
				// same-named function in an outer scope is shadowed, not extended.
				if (scope.Variables.TryGetValue(Variable.Name, out var result))
				{
					if (result is ScriptRuntimeFunction oldFunction)
					{
						oldFunction.AddOption(function.Options[0]);
						return;
					}
				}
				scope.CreateLocal(Variable, function);
			}
			else
			{
				if (scope.TryGet(Variable, out var result))
				{
					if (result is ScriptRuntimeFunction oldFunction)
					{
						oldFunction.AddOption(function.Options[0]);
						return;
					}
				}
				scope.AssignToNearest(Variable, function);
			}
		}

		internal override IEnumerator EvaluateCoroutine(EvaluationScope scope, Diagnostics diagnostics, EvaluationState state)
		{
			// The coroutine form runs the whole assignment on the first MoveNext and yields
			// nothing.
			Evaluate(scope, diagnostics, ref state);
			yield break;
		}
	}
}

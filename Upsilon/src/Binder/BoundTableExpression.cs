/*
 * Builds a table value from a table constructor's statements. They run in a new scope made from
 * the outer one by CreateWithGetOnlyParent, with a fresh evaluation state. Positional entries are
 * stored as locals under string keys counting from 1, while assignments and functions run as
 * statements that define their own names. The result is a NumeratedScriptTable when every entry
 * was positional and a GenericKeyedScriptTable otherwise, both built on that scope.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Upsilon.Binder.VariableSymbols;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.ScriptTable;
using Upsilon.Evaluator;
using UText = Upsilon.Text;
using Type = Upsilon.BaseTypes.Type;

namespace Upsilon.Binder
{
	public class BoundTableExpression : BoundExpression, IBoundNodeScopeOwner
	{
		public BoundTableExpression(Dictionary<string, VariableSymbol> expressions, ImmutableArray<BoundStatement> statements, UText.TextSpan span, BoundScope scope) : base(span)
		{
			Expressions = expressions;
			Statements = statements;
			Scope = scope;
		}

		public override BoundKind Kind => BoundKind.BoundTableExpression;

		public override IEnumerable<BoundNode> GetChildren()
		{
			return Statements;
		}

		/// <summary>
		/// The static type is a composite of Number and an element type. The element type is the
		/// shared value type when every statement is an expression statement of one type, and Nil
		/// otherwise. For {1, 2} that gives Number and Number. {1, true}, any assignment, or an
		/// empty table gives Number and Nil.
		/// </summary>
		public override TypeContainer ValueType
		{
			get
			{
				TypeContainer subType = null;

				foreach (var statement in Statements)
				{
					if (statement is BoundExpressionStatement expressionStatement == false)
					{
						subType = Type.Nil;
						break;
					}
					if (subType == null)
					{
						subType = expressionStatement.Expression.ValueType;
					}
					else if (subType != expressionStatement.Expression.ValueType)
					{
						subType = Type.Nil;
						break;
					}
				}

				var types = new TypeContainer[] { Type.Number, subType ?? Type.Nil };
				return new CompositeTypeContainer(types.ToImmutableArray());
			}
		}

		internal override ScriptType Evaluate(EvaluationScope outerScope, Diagnostics diagnostics, ref EvaluationState outerState)
		{
			var scope = EvaluationScope.CreateWithGetOnlyParent(outerScope);

			// A fresh state keeps LastValue and any flags set by the entries apart from the
			// caller's; only Script is shared.
			var state = new EvaluationState
			{
				Script = outerState.Script,
			};

			// The counter advances for positional entries only, as in the binder: {a = 1, 2} stores
			// 2 under key "1".
			var index = 1;
			bool nonNumeratedOnly = true;

			foreach (BoundStatement statement in Statements)
			{
				switch (statement.Kind)
				{
					case BoundKind.BoundFunctionExpression:
					case BoundKind.BoundAssignmentStatement:
					case BoundKind.BoundFunctionAssignmentStatement:
						statement.Evaluate(scope, diagnostics, ref state);
						nonNumeratedOnly = false;
						break;
					default:
						statement.Evaluate(scope, diagnostics, ref state);
						// A positional entry that leaves LastValue null stores nothing but still
						// uses up its index, so later entries keep their positions.
						if (state.LastValue != null)
						{
							scope.CreateLocal(new VariableSymbol(index.ToString(), state.LastValue.Type, false), state.LastValue);
						}
						// LastValue is cleared so that a later statement which sets nothing isn't
						// stored again under the next index.
						state.LastValue = null;
						index++;
						break;
				}
			}

			if (nonNumeratedOnly)
			{
				return new NumeratedScriptTable(scope);
			}
			else return new GenericKeyedScriptTable(scope);
		}


		public Dictionary<string, VariableSymbol> Expressions { get; }

		public ImmutableArray<BoundStatement> Statements { get; }
		public BoundScope Scope { get; set; }
	}
}

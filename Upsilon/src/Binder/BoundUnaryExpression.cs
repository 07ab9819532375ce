/*
 * Evaluates a unary operator on its operand. Identity returns the operand unchanged. Negation
 * applies to numbers and logical negation to booleans, and both also dispatch to user data's own
 * operators. Length works on any value that implements ILengthType. Every other combination falls
 * out of the switch to a single EvaluationException that names the operator.
 */
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.BaseTypes.Number;
using Upsilon.BaseTypes.ScriptTypeInterfaces;
using Upsilon.BaseTypes.UserData;
using Upsilon.Evaluator;
using Upsilon.Exceptions;
using UText = Upsilon.Text;
using Type = Upsilon.BaseTypes.Type;

namespace Upsilon.Binder
{
	public class BoundUnaryExpression : BoundExpression
	{
		public override BoundKind Kind => BoundKind.BoundUnaryExpression;

		public override IEnumerable<BoundNode> GetChildren()
		{
			yield return InExpression;
		}

		public override TypeContainer ValueType { get; }

		internal override ScriptType Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			// The operand is evaluated before the operator is examined, so its effects happen even
			// when the operator then throws.
			var inExpression = InExpression.Evaluate(scope, diagnostics, ref state);
			switch (Operator.Kind)
			{
				case BoundUnaryOperator.OperatorKind.Identity:
					return inExpression;
				case BoundUnaryOperator.OperatorKind.Negation:
					if (inExpression.Type == Type.Number) return -(ScriptNumber)inExpression;
					if (inExpression.Type == Type.UserData)
					{
						// A value whose Type is UserData is cast directly to GenericUserData, and
						// the operand is passed both as the receiver and as the argument.
						var genericUserData = (GenericUserData)inExpression;
						var (result, notDefined) = genericUserData.UnaryOperator(inExpression, OperatorType.UnaryNegation);
						// An operator the user data does not define falls through to the
						// invalid-operator error instead of returning the result.
						if (notDefined) break;
						else return result;
					}
					break;
				case BoundUnaryOperator.OperatorKind.LogicalNegation:
					if (inExpression.Type == Type.Boolean) return !(ScriptBoolean)inExpression;
					if (inExpression.Type == Type.UserData)
					{
						var genericUserData = (GenericUserData)inExpression;
						var (result, notDefined) = genericUserData.UnaryOperator(inExpression, OperatorType.LogicalNot);
						if (notDefined) break;
						else return result;
					}
					break;
				case BoundUnaryOperator.OperatorKind.Length:
					// Length is chosen by interface, not by the Type tag, so any value
					// implementing ILengthType qualifies.
					if (inExpression is ILengthType lengthType)
					{
						return lengthType.Length();
					}
					break;
			}
			throw new EvaluationException(state.Script.FileName, $"Invalid Unary Operator: {Operator.Kind}", Span);
		}


		public BoundUnaryExpression(BoundUnaryOperator op, BoundExpression inExpression, Type type, UText.TextSpan span)
			: base(span)
		{
			Operator = op;
			InExpression = inExpression;
			ValueType = type;
		}

		public BoundExpression InExpression { get; }
		public BoundUnaryOperator Operator { get; }
	}
}

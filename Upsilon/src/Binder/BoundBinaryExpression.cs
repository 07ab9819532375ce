/*
 * Holds a bound two-operand expression and computes its value at run time. The operator, chosen
 * earlier by the binder, fixes which branch runs; both operand nodes are evaluated here in the
 * same scope and state. Or and And are handled first because they may skip the right operand.
 * Every other operator evaluates left then right, then switches on the operand types: numbers use
 * the numeric operators, strings and user data have their own paths, and equality works on any
 * pair. A pair that no branch accepts ends in an exception, so evaluation never returns a value of
 * the wrong kind.
 */
using System;
using System.Collections.Generic;
using Upsilon.BaseTypes;
using Upsilon.Evaluator;
using Upsilon.Exceptions;
using Upsilon.Parser;
using Type = Upsilon.BaseTypes.Type;
using Op = Upsilon.BaseTypes.UserData.OperatorType;

namespace Upsilon.Binder
{
	public class BoundBinaryExpression : BoundExpression
	{
		public BoundBinaryOperator Operator { get; }

		public BoundExpression LeftExpression { get; }

		public BoundExpression RightExpression { get; }

		public BoundBinaryExpression(BoundBinaryOperator op, BoundExpression leftExpression, BoundExpression rightExpression, Type valueType, Text.TextSpan span)
		  : base(span)
		{
			this.Operator = op;
			this.LeftExpression = leftExpression;
			this.RightExpression = rightExpression;
			// The result type is given by the caller rather than read from the operator, so it can
			// differ from Operator.OutType.
			this.ValueType = valueType;
		}

		public override BoundKind Kind
		{
			get { return BoundKind.BoundBinaryExpression; }
		}

		public override IEnumerable<BoundNode> GetChildren()
		{
			yield return LeftExpression;
			yield return RightExpression;
		}

		public override TypeContainer ValueType { get; }

		internal override ScriptType Evaluate(EvaluationScope scope, Diagnostics diagnostics, ref EvaluationState state)
		{
			// Or only yields true for a Boolean true; any non-Boolean operand counts as false. If
			// the left is true the right is never evaluated, so its side effects do not happen.
			if (Operator.Kind == BoundBinaryOperator.OperatorKind.Or)
			{
				ScriptType leftValue = LeftExpression.Evaluate(scope, diagnostics, ref state);

				if (leftValue.Type == Type.Boolean && ((ScriptBoolean) leftValue).Value)
					return new ScriptBoolean(true);

				ScriptType rightValue = RightExpression.Evaluate(scope, diagnostics, ref state);

				if (rightValue.Type == Type.Boolean && ((ScriptBoolean) rightValue).Value)
					return new ScriptBoolean(true);

				return new ScriptBoolean(false);
			}
			else if (Operator.Kind == BoundBinaryOperator.OperatorKind.And)
			{
				ScriptType leftValue = LeftExpression.Evaluate(scope, diagnostics, ref state);

				if (leftValue.Type != Type.Boolean || !((ScriptBoolean)leftValue).Value)
					return new ScriptBoolean(false);

				ScriptType rightValue = RightExpression.Evaluate(scope, diagnostics, ref state);

				if (rightValue.Type != Type.Boolean || !((ScriptBoolean)rightValue).Value)
					return new ScriptBoolean(false);

				return new ScriptBoolean(true);
			}

			// From here on both operands are always evaluated, left first, before the operator is
			// looked at.
			ScriptType left = LeftExpression.Evaluate(scope, diagnostics, ref state);
			ScriptType right = RightExpression.Evaluate(scope, diagnostics, ref state);

			switch (Operator.Kind)
			{
				case BoundBinaryOperator.OperatorKind.Addition:
					// Number plus number adds numerically; number plus string joins the number's
					// string form with the string, e.g. 1 + "a" gives "1a". Number plus any other
					// type reaches the final exception.
					if (left.Type == Type.Number)
					{
						if (right.Type == Type.Number)
						{
							return (BaseTypes.Number.ScriptNumber) left + (BaseTypes.Number.ScriptNumber) right;
						}
						else if (right.Type == Type.String)
						{
							return new ScriptString(left + right.ToString());
						}
					}
					else
					{
						if (left.Type == Type.String)
						{
							// A string on the left takes any right operand; how that operand is
							// joined depends on the ScriptString addition operator.
							return (ScriptString)left + right;
						}
						else if (left.Type == Type.UserData)
						{
							BaseTypes.UserData.GenericUserData userData = (BaseTypes.UserData.GenericUserData) left;

							// User data may define the operator itself. If it reports the operator
							// as not defined, control falls through to the invalid-operator exception.
							var (result, notDefined) = userData.BinaryOperator(left, Op.Addition, right);

							if (!notDefined)
							{
								return result;
							}
						}
					}
					// Each arithmetic case that returns nothing breaks out of the switch to the
					// final exception rather than returning a default value.
					break;

				// Subtraction, multiplication, division and remainder follow one pattern: two
				// numbers use the numeric operator, and user data on the left may supply the
				// operator itself.
				case BoundBinaryOperator.OperatorKind.Subtraction:
					if (left.Type == Type.Number && right.Type == Type.Number)
					{
						return (BaseTypes.Number.ScriptNumber) left - (BaseTypes.Number.ScriptNumber) right;
					}
					else if (left.Type == Type.UserData)
					{
						BaseTypes.UserData.GenericUserData userData = (BaseTypes.UserData.GenericUserData) left;

						var (result, notDefined) = userData.BinaryOperator(left, Op.Subtraction, right);

						if (!notDefined)
						{
							return result;
						}
					}
					break;

				case BoundBinaryOperator.OperatorKind.Multiplication:
					if (left.Type == Type.Number && right.Type == Type.Number)
					{
						return (BaseTypes.Number.ScriptNumber) left * (BaseTypes.Number.ScriptNumber) right;
					}
					else if (left.Type == Type.UserData)
					{
						BaseTypes.UserData.GenericUserData userData = (BaseTypes.UserData.GenericUserData) left;

						var (result, notDefined) = userData.BinaryOperator(left, Op.Multiplication, right);

						if (!notDefined)
						{
							return result;
						}
					}
					break;

				case BoundBinaryOperator.OperatorKind.Division:
					if (left.Type == Type.Number && right.Type == Type.Number)
					{
						return (BaseTypes.Number.ScriptNumber) left / (BaseTypes.Number.ScriptNumber) right;
					}
					else if (left.Type == Type.UserData)
					{
						BaseTypes.UserData.GenericUserData userData = (BaseTypes.UserData.GenericUserData) left;

						var (result, notDefined) = userData.BinaryOperator(left, Op.Division, right);

						if (!notDefined)
						{
							return result;
						}
					}
					break;

				case BoundBinaryOperator.OperatorKind.Exponent:
					// Exponent accepts only two numbers; any other pair, user data included,
					// reaches the final exception.
					if (left.Type == Type.Number && right.Type == Type.Number)
					{
						return BaseTypes.Number.ScriptNumber.Exponent((BaseTypes.Number.ScriptNumber) left, (BaseTypes.Number.ScriptNumber) right);
					}
					break;

				case BoundBinaryOperator.OperatorKind.Remainder:
					if (left.Type == Type.Number && right.Type == Type.Number)
					{
						return (BaseTypes.Number.ScriptNumber) left % (BaseTypes.Number.ScriptNumber) right;
					}
					else if (left.Type == Type.UserData)
					{
						BaseTypes.UserData.GenericUserData userData = (BaseTypes.UserData.GenericUserData) left;

						var (result, notDefined) = userData.BinaryOperator(left, Op.Modulo, right);

						if (!notDefined)
						{
							return result;
						}
					}
					break;

				// Equality compares any two values through Equals, so mismatched types give false
				// instead of an error.
				case BoundBinaryOperator.OperatorKind.Equality:
					return new ScriptBoolean(left.Equals(right));

				case BoundBinaryOperator.OperatorKind.Inequality:
					return new ScriptBoolean(!left.Equals(right));

				case BoundBinaryOperator.OperatorKind.Less:
					// Ordering comparisons accept only two numbers; other pairs throw a script
					// runtime error that carries the file name and the expression's span and
					// source text.
					if (left.Type == Type.Number && right.Type == Type.Number)
					{
						return (BaseTypes.Number.ScriptNumber) left < (BaseTypes.Number.ScriptNumber) right;
					}
					else
					{
						throw new ScriptRuntimeException(state.Script.FileName, $"Can't find operator '{Operator.Kind}' for types '{left.Type}' and '{right.Type}'", Span, diagnostics.ScriptString.GetSpan(Span));
					}

				case BoundBinaryOperator.OperatorKind.LessEquals:
					if (left.Type == Type.Number && right.Type == Type.Number)
					{
						return (BaseTypes.Number.ScriptNumber) left <= (BaseTypes.Number.ScriptNumber) right;
					}
					else
					{
						throw new ScriptRuntimeException(state.Script.FileName, $"Can't find operator '{Operator.Kind}' for types '{left.Type}' and '{right.Type}'", Span, diagnostics.ScriptString.GetSpan(Span));
					}

				case BoundBinaryOperator.OperatorKind.Greater:
					if (left.Type == Type.Number && right.Type == Type.Number)
					{
						return (BaseTypes.Number.ScriptNumber) left > (BaseTypes.Number.ScriptNumber) right;
					}
					else
					{
						throw new ScriptRuntimeException(state.Script.FileName, $"Can't find operator '{Operator.Kind}' for types '{left.Type}' and '{right.Type}'", Span, diagnostics.ScriptString.GetSpan(Span));
					}

				case BoundBinaryOperator.OperatorKind.GreaterEquals:
					if (left.Type == Type.Number && right.Type == Type.Number)
					{
						return (BaseTypes.Number.ScriptNumber) left >= (BaseTypes.Number.ScriptNumber) right;
					}
					else
					{
						throw new ScriptRuntimeException(state.Script.FileName, $"Can't find operator '{Operator.Kind}' for types '{left.Type}' and '{right.Type}'", Span, diagnostics.ScriptString.GetSpan(Span));
					}
			}

			// Reached by arithmetic on an unsupported pair of types, or by an operator kind the
			// switch does not handle; this is a plain Exception, not a script runtime error.
			throw new Exception("Invalid Binary Operator: " + Operator.Kind);
		}
	}
}

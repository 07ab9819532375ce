/*
 * Selects a binary operator signature for an operator token and the operand types known at binding
 * time. A fixed table lists each supported combination of operator kind, left type, right type and
 * result type. Bind turns the token into an operator kind, treats user data as unknown, then
 * returns the first table entry that matches the known types. The returned entry's OutType gives
 * the binder the expression's result type, and its Kind drives evaluation.
 */
using System;
using System.Linq;
using Upsilon.BaseTypes;
using Upsilon.Parser;
using Type = Upsilon.BaseTypes.Type;

namespace Upsilon.Binder
{
	public class BoundBinaryOperator
	{
		/// <summary>
		/// Entry order matters: when an operand type is unknown the lookup ignores that side, so
		/// the earliest entry with the right kind wins.
		/// </summary>
		private static readonly BoundBinaryOperator[] Operators =
		{
			new BoundBinaryOperator(OperatorKind.Addition,		Type.Number, Type.Number,	Type.Number),

			new BoundBinaryOperator(OperatorKind.Subtraction,	Type.Number, Type.Number,	Type.Number),

			new BoundBinaryOperator(OperatorKind.Multiplication,Type.Number, Type.Number,	Type.Number),

			new BoundBinaryOperator(OperatorKind.Division,		Type.Number, Type.Number,	Type.Number),

			new BoundBinaryOperator(OperatorKind.Exponent,		Type.Number, Type.Number,	Type.Number),

			new BoundBinaryOperator(OperatorKind.Remainder,		Type.Number, Type.Number,	Type.Number),

			new BoundBinaryOperator(OperatorKind.Equality,		Type.Number, Type.Number,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Inequality,	Type.Number, Type.Number,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Less,			Type.Number, Type.Number,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.LessEquals,	Type.Number, Type.Number,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Greater,		Type.Number, Type.Number,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.GreaterEquals, Type.Number, Type.Number,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Equality,		Type.Boolean,Type.Boolean,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Inequality,	Type.Boolean,Type.Boolean,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.And,			Type.Boolean,Type.Boolean,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Or,			Type.Boolean,Type.Boolean,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Addition,		Type.String, Type.String,	Type.String),

			new BoundBinaryOperator(OperatorKind.Addition,		Type.String, Type.Number,	Type.String),

			new BoundBinaryOperator(OperatorKind.Addition,		Type.String, Type.Boolean,	Type.String),

			new BoundBinaryOperator(OperatorKind.Equality,		Type.String, Type.String,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Inequality,	Type.String, Type.String,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Equality,		Type.String, Type.Unknown,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Inequality,	Type.String, Type.Unknown,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Equality,		Type.Table, Type.Unknown,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Inequality,		Type.Table, Type.Unknown,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Equality,		Type.Coroutine, Type.Unknown,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Inequality,		Type.Coroutine, Type.Unknown,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Equality,		Type.Boolean,Type.Unknown,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Inequality, 	Type.Boolean,Type.Unknown,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Equality,		Type.Null, Type.Unknown,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Inequality,		Type.Null, Type.Unknown,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Equality, 		Type.Table,Type.Table,	Type.Boolean),

			new BoundBinaryOperator(OperatorKind.Inequality, 	Type.Table,Type.Table,	Type.Boolean)
		};

		/// <summary>
		/// Operand types are private and read only by Bind's lookup.
		/// </summary>
		private Type LeftType { get; }

		private Type RightType { get; }

		public Type OutType { get; }

		public OperatorKind Kind { get; }

		public enum OperatorKind
		{
			Addition,
			Subtraction,
			Multiplication,
			Division,

			Equality,
			Inequality,

			GreaterEquals,
			Greater,

			LessEquals,
			Less,

			And,
			Or,

			Exponent,
			Remainder
		}

		/// <summary>
		/// Builds an operator whose two operands and result all share one type.
		/// </summary>
		private BoundBinaryOperator(OperatorKind kind, Type outType)
		{
			this.Kind = kind;
			this.LeftType = outType;
			this.RightType = outType;
			this.OutType = outType;
		}

		private BoundBinaryOperator(OperatorKind kind, Type leftType, Type rightType, Type outType)
		{
			this.Kind = kind;
			this.LeftType = leftType;
			this.RightType = rightType;
			this.OutType = outType;
		}

		public static BoundBinaryOperator Bind(SyntaxKind operatorToken, Type left, Type right)
		{
			OperatorKind kind;

			// User data is looked up as unknown, so its operators match on the other operand alone
			// and the user data may define them at run time.
			if (left == Type.UserData)
				left = Type.Unknown;

			if(right == Type.UserData)
				right = Type.Unknown;

			switch (operatorToken)
			{
				case SyntaxKind.Plus:
					kind = OperatorKind.Addition;
					break;
				case SyntaxKind.Minus:
					kind = OperatorKind.Subtraction;
					break;
				case SyntaxKind.Star:
					kind = OperatorKind.Multiplication;
					break;
				case SyntaxKind.Slash:
					kind = OperatorKind.Division;
					break;
				case SyntaxKind.PercentSign:
					kind = OperatorKind.Remainder;
					break;
				case SyntaxKind.RoofSign:
					kind = OperatorKind.Exponent;
					break;

				case SyntaxKind.EqualsEquals:
					kind = OperatorKind.Equality;
					break;
				case SyntaxKind.TildeEquals:
					kind = OperatorKind.Inequality;
					break;
				case SyntaxKind.Less:
					kind = OperatorKind.Less;
					break;
				case SyntaxKind.LessEquals:
					kind = OperatorKind.LessEquals;
					break;
				case SyntaxKind.Greater:
					kind = OperatorKind.Greater;
					break;
				case SyntaxKind.GreaterEquals:
					kind = OperatorKind.GreaterEquals;
					break;

				case SyntaxKind.AndKeyword:
					kind = OperatorKind.And;
					break;
				case SyntaxKind.OrKeyword:
					kind = OperatorKind.Or;
					break;

				// Any token not listed here throws, so only these fourteen tokens ever bind.
				default:
					throw new Exception("Unknown binary operator token: " + operatorToken);
			}

			// With both types unknown the first entry of that kind is taken, e.g. Plus gives
			// Number, Number to Number, so the result is typed Number. With one side known only
			// that side is compared, e.g. unknown == Number matches Number, Number to Boolean.
			// With both known both must match exactly, e.g. String + Number finds String, Number
			// to String. No match returns null, e.g. Minus on two strings.
			if(left == Type.Unknown && right == Type.Unknown)
				return Operators.FirstOrDefault(op => op.Kind == kind);
			else if(left == Type.Unknown)
				return Operators.FirstOrDefault(op => op.Kind == kind && op.RightType == right);
			else if(right == Type.Unknown)
				return Operators.FirstOrDefault(op => op.Kind == kind && op.LeftType == left);
			else
				return Operators.FirstOrDefault(op => op.Kind == kind && op.LeftType == left && op.RightType == right);
		}
	}
}

/*
 * Describes unary operators as entries in a fixed table of operator kind, operand type and result
 * type. Bind maps a parser token to a kind and returns the first table entry that fits the
 * operand's type, or null when none does.
 */
using System;
using System.Linq;
using Upsilon.BaseTypes;
using Upsilon.Parser;
using Type = Upsilon.BaseTypes.Type;

namespace Upsilon.Binder
{
    public class BoundUnaryOperator
    {
        public enum OperatorKind
        {
            Identity,
            Negation,
            LogicalNegation,
            Length,
        }

        /// <summary>
        /// Entries are searched in this order; the first match wins. Identity and negation take
        /// only Number, logical negation only Boolean, and length takes String, Table or UserData
        /// and gives a Number.
        /// </summary>
        private static readonly BoundUnaryOperator[] Operators =
        {
            new BoundUnaryOperator(OperatorKind.Identity, Type.Number, Type.Number),
            new BoundUnaryOperator(OperatorKind.Negation, Type.Number, Type.Number),
            new BoundUnaryOperator(OperatorKind.LogicalNegation, Type.Boolean, Type.Boolean),
            new BoundUnaryOperator(OperatorKind.Length, Type.String, Type.Number),
            new BoundUnaryOperator(OperatorKind.Length, Type.Table, Type.Number),
            new BoundUnaryOperator(OperatorKind.Length, Type.UserData, Type.Number),
        };

        private Type InType { get; }
        public Type OutType { get; }
        public OperatorKind Kind { get; }

        private BoundUnaryOperator(OperatorKind kind, Type inType, Type outType)
        {
            Kind = kind;
            InType = inType;
            OutType = outType;
        }

        public static BoundUnaryOperator Bind(SyntaxKind operatorToken, Type inType)
        {
            OperatorKind kind;
            switch (operatorToken)
            {
                case SyntaxKind.Plus:
                    kind = OperatorKind.Identity;
                    break;
                case SyntaxKind.Minus:
                    kind = OperatorKind.Negation;
                    break;
                case SyntaxKind.NotKeyword:
                    kind = OperatorKind.LogicalNegation;
                    break;
                case SyntaxKind.PoundSign:
                    kind = OperatorKind.Length;
                    break;
                default:
                    // Tokens other than +, -, not and # are rejected with an exception rather than
                    // a null result.
                    throw new Exception($"Unknown unary operator token: {operatorToken}");
            }
            // With an operand of Unknown type, the first entry of that kind is used. For example,
            // `#x` on an unknown x binds to String length.
            if (inType == Type.Unknown)
                return Operators.FirstOrDefault(op => op.Kind == kind);
            else
                return Operators.FirstOrDefault(op => op.Kind == kind && op.InType == inType);
        }
    }
}

/*
 * Gives the binding strength of unary and binary operator kinds through extension methods on
 * SyntaxKind.
 */
namespace Upsilon.Parser
{
    public static class SyntaxKindPrecedence
    {
        /// <summary>
        /// Later members bind tighter; None means the kind has no precedence in that position.
        /// </summary>
        public enum Precedence
        {
            None,
            LogicalOr,
            LogicalAnd,
            Equality,
            Additive,
            Multiplicative,
            Unary,
        }

        public static Precedence UnaryOperatorPrecedence(this SyntaxKind kind)
        {
            switch (kind)
            {
                case SyntaxKind.Tilde:
                case SyntaxKind.UnaryMinus:
                // Minus appears in both tables, so whether it acts as unary or binary depends on
                // which method the parser calls.
                case SyntaxKind.Minus:
                case SyntaxKind.PoundSign:
                case SyntaxKind.NotKeyword:
                    return Precedence.Unary;
                default:
                    return Precedence.None;
            }
        }

        /// <summary>
        /// Example: in a + b * c, Star ranks Multiplicative above Plus at Additive, so comparing
        /// these values groups the product first. RoofSign ranks equal to multiplication here.
        /// </summary>
        public static Precedence BinaryOperatorPrecedence(this SyntaxKind kind)
        {
            switch (kind)
            {
                case SyntaxKind.TildeEquals:
                case SyntaxKind.EqualsEquals:
                case SyntaxKind.Less:
                case SyntaxKind.LessEquals:
                case SyntaxKind.Greater:
                case SyntaxKind.GreaterEquals:
                    return Precedence.Equality;

                case SyntaxKind.AndKeyword:
                    return Precedence.LogicalAnd;

                case SyntaxKind.OrKeyword:
                    return Precedence.LogicalOr;

                case SyntaxKind.Plus:
                case SyntaxKind.Minus:
                    return Precedence.Additive;

                case SyntaxKind.Star:
                case SyntaxKind.Slash:
                case SyntaxKind.PercentSign:
                case SyntaxKind.RoofSign:
                    return Precedence.Multiplicative;
                default:
                    return Precedence.None;
            }
        }
    }
}

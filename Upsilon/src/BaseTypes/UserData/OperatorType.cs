/*
 * Names three unary operators followed by five binary arithmetic operators.
 */
namespace Upsilon.BaseTypes.UserData
{
    public enum OperatorType
    {
        UnaryPlus,
        UnaryNegation,
        LogicalNot,
        Addition,
        Subtraction,
        Multiplication,
        Division,
        Modulo
    }
}

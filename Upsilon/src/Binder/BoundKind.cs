/*
 * Tags every bound node so code can switch on its kind. The statement kinds come first, then the
 * expression kinds and the symbol kinds.
 */
namespace Upsilon.Binder
{
    public enum BoundKind
    {
        /// <summary>
        /// The root node of a bound script.
        /// </summary>
        BoundScript,
        BoundBlockStatement,
        BoundExpressionStatement,
        BoundAssignmentStatement,
        BoundMultiAssignmentStatement,
        BoundTableAssigmentStatement,
        BoundFunctionAssignmentStatement,
        BoundIfStatement,
        BoundElseStatement,
        BoundReturnStatement,
        BoundNumericForStatement,
        BoundGenericForStatement,
        BoundWhileStatement,
        BoundBreakStatement,
        BoundYieldStatement,

        /// <summary>
        /// Expression kinds and their parts begin here.
        /// </summary>
        BoundBadExpression,
        BoundLiteralExpression,
        BoundUnaryExpression,
        BoundBinaryExpression,
        VariableExpression,
        BoundVariableSymbol,
        BoundFunctionCallExpression,
        BoundFunctionExpression,
        BoundPromise,
        BoundTableExpression,
        BoundIndexExpression,
        BoundFullstopIndexExpression,
    }
}

/*
 * Syntax node for assigning to a table-element expression, spanning from the target expression to
 * the assigned value.
 */
using Upsilon.Text;

namespace Upsilon.Parser
{
    public class TableAssigmentStatementSyntax : StatementSyntax
    {
        public ExpressionSyntax TableExpression { get; }
        public SyntaxToken AssignmentToken { get; }
        public ExpressionSyntax Expression { get; }

        public TableAssigmentStatementSyntax(ExpressionSyntax tableExpression, SyntaxToken assignmentToken, ExpressionSyntax expression)
        {
            TableExpression = tableExpression;
            AssignmentToken = assignmentToken;
            Expression = expression;

            Span = TextSpan.Between(tableExpression.Span, expression.Span);
        }

        public override SyntaxKind Kind => SyntaxKind.TableAssignmentStatement;

        /// <summary>
        /// Children come in source order: target, assignment token, value.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<SyntaxNode> ChildNodes()
        {
            yield return TableExpression;
            yield return AssignmentToken;
            yield return Expression;
        }
    }
}

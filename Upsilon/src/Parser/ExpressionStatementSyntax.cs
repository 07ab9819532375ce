using System.Collections.Generic;

namespace Upsilon.Parser
{
    /// <summary>
    /// An expression, such as a call, used as a statement.
    /// </summary>
    public class ExpressionStatementSyntax : StatementSyntax
    {
        public ExpressionStatementSyntax(ExpressionSyntax expression)
        {
            Expression = expression;
            Span = expression.Span;
        }

        public ExpressionSyntax Expression { get; }

        public override SyntaxKind Kind => SyntaxKind.ExpressionStatement;

        public override IEnumerable<SyntaxNode> ChildNodes()
        {
            yield return Expression;
        }
    }
}

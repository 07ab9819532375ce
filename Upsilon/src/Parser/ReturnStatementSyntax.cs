/*
 * Syntax node for return with an optional expression.
 */
using Upsilon.Text;

namespace Upsilon.Parser
{
    public class ReturnStatementSyntax : StatementSyntax
    {
        public ReturnStatementSyntax(SyntaxToken returnToken, ExpressionSyntax expression)
        {
            ReturnToken = returnToken;
            Expression = expression;

            // With no expression the span is just the return token; with one it runs from return
            // to the end of the expression.
            Span = TextSpan.Between(returnToken.Span, (expression ?? (SyntaxNode)returnToken).Span);
        }

        public SyntaxToken ReturnToken { get; }
        public ExpressionSyntax Expression { get; }

        public override SyntaxKind Kind => SyntaxKind.ReturnStatement;

        /// <summary>
        /// Only the expression is reported as a child, not the return token.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<SyntaxNode> ChildNodes()
        {
            yield return Expression;
        }
    }
}

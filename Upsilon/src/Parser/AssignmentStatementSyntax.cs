/*
 * Represents an assignment statement with an optional 'local' keyword. Its span and comment data
 * start at 'local' when present and at the target otherwise. ChildNodes yields the tokens and
 * expressions in source order.
 */
using System.Collections.Generic;
using Upsilon.Text;

namespace Upsilon.Parser
{
    /// <summary>
    /// 'local a = e' or 'a = e'.
    /// </summary>
    public class AssignmentStatementSyntax : StatementSyntax
    {
        /// <summary>
        /// localToken is null for an assignment without 'local'.
        /// </summary>
        public AssignmentStatementSyntax(SyntaxToken localToken, VariableExpressionSyntax identifier,
            SyntaxToken equalsToken, ExpressionSyntax expression)
        {
            LocalToken = localToken;
            Identifier = identifier;
            EqualsToken = equalsToken;
            Expression = expression;
            // Comments above the statement are kept on its first token.
            CommentData = (localToken ?? identifier.Identifier).CommentData;
            // The cast gives both sides of ?? a common type. The span runs from the first token to
            // the end of the assigned expression.
            Span = TextSpan.Between((localToken ?? (SyntaxNode) identifier).Span, expression.Span);
        }

        public SyntaxToken LocalToken { get; }
        public ExpressionSyntax Identifier { get; }
        public SyntaxToken EqualsToken { get; }
        public ExpressionSyntax Expression { get; }
        public string[] CommentData { get; }

        public override SyntaxKind Kind => SyntaxKind.AssignmentStatement;

        public override IEnumerable<SyntaxNode> ChildNodes()
        {
            // Skipping an absent local token keeps null out of the child list.
            if (LocalToken != null)
                yield return LocalToken;
            yield return Identifier;
            yield return EqualsToken;
            yield return Expression;
        }
    }
}

/*
 * Represents a 'break' statement; its only child and its span come from the break token.
 */
using System.Collections.Generic;

namespace Upsilon.Parser
{
    public class BreakStatementSyntax : StatementSyntax
    {
        public BreakStatementSyntax(SyntaxToken breakToken)
        {
            BreakToken = breakToken;
            Span = breakToken.Span;
        }

        public SyntaxToken BreakToken { get; }

        public override SyntaxKind Kind => SyntaxKind.BreakStatement;

        public override IEnumerable<SyntaxNode> ChildNodes()
        {
            yield return BreakToken;
        }
    }
}

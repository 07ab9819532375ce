/*
 * Syntax node for an else branch: the else keyword, its block and the closing end, with a span
 * running from the else token to the end token.
 */
using Upsilon.Text;

namespace Upsilon.Parser
{
    public sealed class ElseStatementSyntax : StatementSyntax
    {
        public SyntaxToken ElseToken { get; }

        public BlockStatementSyntax Block { get; }

        public SyntaxToken EndToken { get; }

        public ElseStatementSyntax(SyntaxToken elseToken, BlockStatementSyntax block, SyntaxToken endToken)
        {
            ElseToken = elseToken;
            Block = block;
            EndToken = endToken;

            Span = TextSpan.Between(elseToken.Span, endToken.Span);
        }

        public override SyntaxKind Kind => SyntaxKind.ElseStatement;

        public override System.Collections.Generic.IEnumerable<SyntaxNode> ChildNodes()
        {
            yield return ElseToken;
            yield return Block;
            yield return EndToken;
        }
    }
}

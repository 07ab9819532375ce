/*
 * Syntax node for an elseif branch; it reuses the if-statement layout and exposes IfToken as
 * ElseIfToken. It can be converted from a parsed IfStatementSyntax, keeping that node's chained
 * elseif and else parts. It can also be built directly with an end token, an else part or a
 * following elseif.
 */
using Upsilon.Text;

namespace Upsilon.Parser
{
    public sealed class ElseIfStatementSyntax : IfStatementSyntax
    {
        public SyntaxToken ElseIfToken => IfToken;

        public override SyntaxKind Kind => SyntaxKind.ElseIfStatement;

        /// <summary>
        /// Span is recomputed, from the elseif token to the block, only once the enumeration has
        /// yielded all four children.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<SyntaxNode> ChildNodes()
        {
            yield return ElseIfToken;
            yield return Condition;
            yield return ThenToken;
            yield return Block;

            Span = TextSpan.Between(ElseIfToken.Span, Block.Span);
        }

        /// <summary>
        /// The base constructor receives the end token, and the chained branches are copied
        /// afterwards.
        /// </summary>
        public ElseIfStatementSyntax(IfStatementSyntax s) :
            base(s.IfToken, s.Condition, s.ThenToken, s.Block, s.EndToken)
        {
            NextElseIfStatement = s.NextElseIfStatement;
            ElseStatement = s.ElseStatement;
        }

        public ElseIfStatementSyntax(SyntaxToken ifToken, ExpressionStatementSyntax condition, SyntaxToken thenToken, BlockStatementSyntax block, SyntaxToken endToken) : base(ifToken, condition, thenToken, block, endToken)
        {
        }

        public ElseIfStatementSyntax(SyntaxToken ifToken, ExpressionStatementSyntax condition, SyntaxToken thenToken, BlockStatementSyntax block, ElseStatementSyntax elseStatement) : base(ifToken, condition, thenToken, block, elseStatement)
        {
        }

        public ElseIfStatementSyntax(SyntaxToken ifToken, ExpressionStatementSyntax condition, SyntaxToken thenToken, BlockStatementSyntax block, ElseIfStatementSyntax nextElseIfStatement) : base(ifToken, condition, thenToken, block, nextElseIfStatement)
        {
        }
    }
}

/*
 * Represents an if statement in one of three forms: closed by its own end token, followed by an
 * else branch, or followed by an elseif chain. The two extended constructors call the first with a
 * null end token and then widen the span to the end of the else or elseif node. ChildNodes yields
 * the optional parts only when they are set.
 */
using System.Collections.Generic;
using Upsilon.Text;

namespace Upsilon.Parser
{
    /// <summary>
    /// 'if c then ... end', followed by either an elseif chain or an else branch.
    /// </summary>
    public class IfStatementSyntax : StatementSyntax
    {
        public IfStatementSyntax(SyntaxToken ifToken, ExpressionStatementSyntax condition, SyntaxToken thenToken,
            BlockStatementSyntax block, SyntaxToken endToken)
        {
            IfToken = ifToken;
            Condition = condition;
            ThenToken = thenToken;
            Block = block;
            EndToken = endToken;
            // When endToken is null the span ends at the block's end. The cast lets ?? mix a token
            // with a block.
            Span = TextSpan.Between(ifToken.Span, (endToken ?? (SyntaxNode) block).Span);
        }

        public IfStatementSyntax(SyntaxToken ifToken, ExpressionStatementSyntax condition, SyntaxToken thenToken,
            BlockStatementSyntax block, ElseStatementSyntax elseStatement)
            : this(ifToken, condition, thenToken, block, (SyntaxToken) null)
        {
            ElseStatement = elseStatement;
            // This overwrites the span set by the chained constructor, so that it covers the else
            // branch.
            Span = TextSpan.Between(ifToken.Span, elseStatement.Span);
        }

        public IfStatementSyntax(SyntaxToken ifToken, ExpressionStatementSyntax condition, SyntaxToken thenToken,
            BlockStatementSyntax block, ElseIfStatementSyntax nextElseIfStatement)
            : this(ifToken, condition, thenToken, block, (SyntaxToken) null)
        {
            NextElseIfStatement = nextElseIfStatement;
            Span = TextSpan.Between(ifToken.Span, nextElseIfStatement.Span);
        }

        public SyntaxToken IfToken { get; }
        public ExpressionStatementSyntax Condition { get; }
        public SyntaxToken ThenToken { get; }
        public BlockStatementSyntax Block { get; }
        public SyntaxToken EndToken { get; }
        public ElseIfStatementSyntax NextElseIfStatement { get; protected set; }
        public ElseStatementSyntax ElseStatement { get; protected set; }

        public override SyntaxKind Kind => SyntaxKind.IfStatement;

        public override IEnumerable<SyntaxNode> ChildNodes()
        {
            yield return IfToken;
            yield return Condition;
            yield return ThenToken;
            yield return Block;
            // Each constructor sets at most one of NextElseIfStatement and ElseStatement, and
            // EndToken is null whenever either one is set.
            if (NextElseIfStatement != null)
                yield return NextElseIfStatement;
            if (ElseStatement != null)
                yield return ElseStatement;
            if (EndToken != null)
                yield return EndToken;
        }
    }
}

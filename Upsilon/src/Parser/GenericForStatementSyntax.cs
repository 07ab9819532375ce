/*
 * Represents a generic for loop. It holds each loop variable, the expression being iterated, and
 * the body, with a span from 'for' to 'end'. ChildNodes yields every stored token and node in
 * source order, with each variable in turn. Separators between variables are not stored, so they
 * never appear as children.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Upsilon.Text;

namespace Upsilon.Parser
{
    /// <summary>
    /// 'for k, v in e do ... end'.
    /// </summary>
    public class GenericForStatementSyntax : StatementSyntax
    {
        public GenericForStatementSyntax(SyntaxToken forToken, ImmutableArray<IdentifierToken> variables,
            SyntaxToken inToken, ExpressionSyntax enumerableExpression, SyntaxToken doToken,
            BlockStatementSyntax block, SyntaxToken endToken)
        {
            ForToken = forToken;
            Variables = variables;
            InToken = inToken;
            EnumerableExpression = enumerableExpression;
            DoToken = doToken;
            Block = block;
            EndToken = endToken;
            // The span covers the whole loop, from the for keyword to the end token.
            Span = TextSpan.Between(forToken.Span, endToken.Span);
        }

        public SyntaxToken ForToken { get; }
        public ImmutableArray<IdentifierToken> Variables { get; }
        public SyntaxToken InToken { get; }
        public ExpressionSyntax EnumerableExpression { get; }
        public SyntaxToken DoToken { get; }
        public BlockStatementSyntax Block { get; }
        public SyntaxToken EndToken { get; }

        public override SyntaxKind Kind => SyntaxKind.GenericForStatement;

        public override IEnumerable<SyntaxNode> ChildNodes()
        {
            yield return ForToken;
            // Each loop variable is its own child, in the order it was written.
            foreach (var variable in Variables)
                yield return variable;
            yield return InToken;
            yield return EnumerableExpression;
            yield return DoToken;
            yield return Block;
            yield return EndToken;
        }
    }
}

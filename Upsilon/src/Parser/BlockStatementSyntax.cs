using System.Collections.Generic;
using System.Collections.Immutable;
using Upsilon.Text;

namespace Upsilon.Parser
{
    /// <summary>
    /// A sequence of statements, such as a whole script or the body of a function, loop or branch.
    /// </summary>
    public class BlockStatementSyntax : StatementSyntax
    {
        public BlockStatementSyntax(ImmutableArray<StatementSyntax> statements, TextSpan span)
        {
            Statements = statements;
            Span = span;
        }

        public ImmutableArray<StatementSyntax> Statements { get; }

        public override SyntaxKind Kind => SyntaxKind.BlockStatement;

        public override IEnumerable<SyntaxNode> ChildNodes()
        {
            return Statements;
        }
    }
}

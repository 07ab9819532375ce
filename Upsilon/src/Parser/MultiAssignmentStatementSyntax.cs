/*
 * Syntax node for assigning one expression to several identifiers, optionally preceded by the
 * local keyword.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Upsilon.Text;

namespace Upsilon.Parser
{
    public class MultiAssignmentStatementSyntax : StatementSyntax
    {
        public SyntaxToken LocalKeyword { get; }
        public ImmutableArray<IdentifierToken> Identifiers { get; }
        public SyntaxToken AssignmentToken { get; }
        public ExpressionSyntax Expression { get; }

        public MultiAssignmentStatementSyntax(SyntaxToken localKeyword, IEnumerable<IdentifierToken> identifiers, SyntaxToken assignmentToken, ExpressionSyntax expression)
        {
            LocalKeyword = localKeyword;
            Identifiers = identifiers.ToImmutableArray();
            AssignmentToken = assignmentToken;
            Expression = expression;

            // Without a local keyword the span starts at the first identifier, so the identifier
            // list must not be empty.
            Span = TextSpan.Between(localKeyword?.Span ?? Identifiers.First().Span, expression.Span);
        }

        public override SyntaxKind Kind => SyntaxKind.MultiAssignmentStatement;

        public override IEnumerable<SyntaxNode> ChildNodes()
        {
            // LocalKeyword is yielded even when it is null.
            yield return LocalKeyword;
            foreach (var expressionSyntax in Identifiers)
                yield return expressionSyntax;
            yield return AssignmentToken;
            yield return Expression;
        }
    }
}

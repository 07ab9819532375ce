/*
 * Represents a named function definition, with or without 'local'. It pairs the name token with
 * the function expression, and takes its comment data and the start of its span from 'local' or
 * else from the expression's function keyword. ChildNodes omits the local token when it is absent.
 */
using System.Collections.Generic;
using Upsilon.Text;

namespace Upsilon.Parser
{
    /// <summary>
    /// 'function f(...) ... end' or 'local function f(...) ... end', and the same with 'coroutine'.
    /// </summary>
    public class FunctionAssignmentStatementSyntax : StatementSyntax
    {
        public FunctionAssignmentStatementSyntax(SyntaxToken localToken, IdentifierToken identifier,
            FunctionExpressionSyntax functionExpression)
        {
            LocalToken = localToken;
            Identifier = identifier;
            FunctionExpression = functionExpression;
            // Without 'local', comments attached to the function keyword inside the expression
            // become the statement's comments.
            CommentData = (localToken ?? functionExpression.FunctionToken).CommentData;
            // The span ends where the function expression ends.
            Span = TextSpan.Between((localToken ?? functionExpression.FunctionToken).Span, functionExpression.Span);
        }

        public SyntaxToken LocalToken { get; }
        public IdentifierToken Identifier { get; }
        public FunctionExpressionSyntax FunctionExpression { get; }
        public string[] CommentData { get; }

        public override SyntaxKind Kind => SyntaxKind.FunctionAssignmentStatement;

        public override IEnumerable<SyntaxNode> ChildNodes()
        {
            if (LocalToken != null)
                yield return LocalToken;
            yield return Identifier;
            yield return FunctionExpression;
        }
    }
}

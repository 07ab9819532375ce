/*
 * Common base type that marks syntax nodes as statements.
 */
namespace Upsilon.Parser
{
    public abstract class StatementSyntax : SyntaxNode
    {
    }
}

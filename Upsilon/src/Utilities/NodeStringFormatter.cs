/*
 * Renders a syntax tree as indented text, one node per line, recursing into each child with the
 * depth raised by one.
 */
using System.Text;
using Upsilon.Parser;

namespace Upsilon.Utilities
{
    public static class NodeStringFormatter
    {
        public static string Print(this SyntaxNode token, int depth = 0)
        {
            StringBuilder str = new StringBuilder();
            // The root gets no prefix. Deeper nodes get depth minus one tabs and then "|-- ", so
            // depth 2 prints one tab and "|-- " before the kind.
            int amount = depth - 1;
            for (int i = 0; i < amount; i++)
                str.Append("\t");

            if (depth > 0)
            {
                str.Append("|-- ");
            }

            str.Append(token.Kind);
            if (token is SyntaxToken syntaxToken && syntaxToken.Value != null)
            {
                str.Append($" - {syntaxToken.Value}");
            }

            foreach (SyntaxNode child in token.ChildNodes())
            {
                // Optional children, such as a missing type name, are null.
                if (child == null)
                    continue;
                str.Append("\n");
                str.Append(child.Print(depth + 1));
            }

            return str.ToString();
        }
    }
}

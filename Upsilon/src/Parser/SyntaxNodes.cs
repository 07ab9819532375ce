/*
 * Base syntax types: every node has a kind, a span and a child enumeration, and tokens are leaf
 * nodes carrying an optional value and comment data.
 */
using System.Collections.Generic;
using Upsilon.Text;

namespace Upsilon.Parser
{
    public abstract class SyntaxNode
    {
        public abstract SyntaxKind Kind { get; }

        public abstract IEnumerable<SyntaxNode> ChildNodes();
        /// <summary>
        /// The span is settable so that derived nodes can assign it in their constructors.
        /// </summary>
        public virtual TextSpan Span { get; set; }
    }

    public class SyntaxToken : SyntaxNode
    {
        public override SyntaxKind Kind { get; }

        /// <summary>
        /// The text argument is not stored; only the kind, span and value are kept.
        /// </summary>
        public SyntaxToken(SyntaxKind kind, TextSpan position, string text, object value)
        {
            Kind = kind;
            Span = position;
            Value = value;
        }

        public SyntaxToken(SyntaxKind kind, TextSpan position, int length, object value)
        {
            Kind = kind;
            Span = position;
            Value = value;
        }

        public object Value { get; }

        public string[] CommentData { get; set; }

        public override IEnumerable<SyntaxNode> ChildNodes()
        {
            yield break;
        }
    }

    /// <summary>
    /// A return keyword token that also records whether a line break follows it.
    /// </summary>
    public class ReturnSyntaxToken : SyntaxToken
    {
        public bool FollowedByLineBreak { get; }

        public ReturnSyntaxToken(TextSpan position, bool followedByLineBreak) : base(SyntaxKind.ReturnKeyword, position, "return", null)
        {
            FollowedByLineBreak = followedByLineBreak;
        }
    }
}

/*
 * Marks a region of source by line and column. SourceText uses the line value directly as a
 * zero-based index into its line array. Between builds a span that runs from the start of the
 * first span to the end of the second.
 */
namespace Upsilon.Text
{
    /// <summary>
    /// Class to represent a span in text
    /// </summary>
    public struct TextSpan
    {
        public int StartLine { get; }
        public int StartPosition { get; }

        public int EndLine { get; }
        public int EndPosition { get; }

        public TextSpan(int startLine, int startPosition, int endLine, int endPosition)
        {
            StartLine = startLine;
            StartPosition = startPosition;
            EndLine = endLine;
            EndPosition = endPosition;
        }

        public override string ToString()
        {
            return $"({StartLine}, {StartPosition}) - ({EndLine}, {EndPosition})";
        }

        public static TextSpan Between(TextSpan start, TextSpan end)
        {
            return new TextSpan(start.StartLine, start.StartPosition, end.EndLine, end.EndPosition);
        }

        public bool Contains(int linePosition, int characterPosition)
        {
            // Both ends count as inside: a span (2,4)-(2,9) contains (2,4) and (2,9) but not
            // (2,10). A multi-line span covers its start line from StartPosition on, every middle
            // line in full, and its end line up to EndPosition.
            if (StartLine == EndLine && linePosition == StartLine)
            {
                return characterPosition >= StartPosition && characterPosition <= EndPosition;
            }

            if (StartLine == linePosition && StartPosition <= characterPosition)
                return true;
            if (StartLine < linePosition && EndLine > linePosition)
                return true;
            if (EndLine == linePosition && EndPosition >= characterPosition)
                return true;

            return false;
        }
    }
}

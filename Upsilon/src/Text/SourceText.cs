using System.Runtime.CompilerServices;
using System.Text;

namespace Upsilon.Text
{
    /// <summary>
    /// A class to represent actual code as text
    /// </summary>
    public class SourceText
    {
        private readonly string[] _text;

        public SourceText(string text)
        {
            // Only '\n' splits lines, so a "\r\n" source keeps a trailing '\r' on each line.
            _text = text.Split('\n');
        }

        /// <summary>
        /// Get a string span with given markings
        /// </summary>
        /// <param name="startLine"></param>
        /// <param name="startPosition"></param>
        /// <param name="endLine"></param>
        /// <param name="endPosition"></param>
        /// <returns></returns>
        public string GetSpan(int startLine, int startPosition, int endLine, int endPosition)
        {
            // A negative start is clamped to column 0, which lets callers ask for "n characters
            // before" near the line start.
            if (startPosition < 0)
                startPosition = 0;

            // Asking for a line past the end gives empty text rather than an exception; endLine
            // gets no such check.
            if (startLine >= _text.Length) return string.Empty; 
            
            if (startLine == endLine)
            {
                // An end past the line is clamped to the line length, e.g. a line of length 12
                // with end 10000 ends at 12.
                if (endPosition > _text[startLine].Length)
                    endPosition = _text[startLine].Length;

                return _text[startLine].Substring(startPosition, endPosition - startPosition);
            }

            StringBuilder builder = new StringBuilder();
            builder.Append(_text[startLine].Substring(startPosition));
            // Middle lines are joined without their newlines, since the split removed them.
            for (int i = startLine + 1; i < endLine; i++)
            {
                builder.Append(_text[i]);
            }

            if (endPosition > _text[endLine].Length)
                endPosition = _text[endLine].Length;
                
            builder.Append(_text[endLine].Substring(0, endPosition));

            return builder.ToString();
        }

        /// <summary>
        /// Get a string value of the line at the given position
        /// </summary>
        /// <param name="linePosition"></param>
        /// <returns></returns>
        public string GetLine(int linePosition)
        {
            return _text[linePosition];
        }

        /// <summary>
        /// Get a string span with given markings
        /// </summary>
        /// <param name="span"></param>
        /// <returns></returns>
        public string GetSpan(TextSpan span)
        {
            return GetSpan(span.StartLine, span.StartPosition, span.EndLine, span.EndPosition);
        }
    }
}

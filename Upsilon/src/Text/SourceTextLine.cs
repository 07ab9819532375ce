/*
 * Read-only value holding one source line's start offset and length.
 */
namespace Upsilon.Text
{
    public struct SourceTextLine
    {
        public SourceTextLine(int start, int lineLength)
        {
            Start = start;
            LineLength = lineLength;
        }

        public int Start { get; }
        public int LineLength { get; }
        /// <summary>
        /// Computed on each read, e.g. start 10, length 5 gives 15.
        /// </summary>
        public int End => Start + LineLength;
    }
}

using System.Collections.Generic;

namespace Upsilon.Evaluator.Debugging
{
    /// <summary>
    /// The breakpoints a debugger has set; the evaluator marks them on the bound statements before a run.
    /// </summary>
    public static class DebugSession
    {
        public static Dictionary<string, DebugFile> Files { get; } = new Dictionary<string, DebugFile>();

        public static bool DebuggerAttached { get; set; }

        public static DebugFile GetFileInfo(string fileName)
        {
            return Files.TryGetValue(fileName, out var file) ? file : null;
        }
    }

    public class DebugFile
    {
        public List<Breakpoint> Breakpoints { get; } = new List<Breakpoint>();
    }

    public class Breakpoint
    {
        public int Line { get; set; }
        public int Position { get; set; }
    }
}

/*
 * Holds one logged diagnostic and renders pieces of the source around its span. It does this by
 * asking the owning Diagnostics' SourceText for substrings, so a caller can print the context
 * before, at and after the error.
 */
using Upsilon.Text;
using Upsilon.Utilities;

namespace Upsilon
{
    public class DiagnosticsMessage
    {
        public Diagnostics Diagnostics { get; }
        public DiagnosticLevel DiagnosticLevel { get; }
        public string Message { get; }
        public TextSpan Span { get; }

        public DiagnosticsMessage(Diagnostics diagnostics, DiagnosticLevel diagnosticLevel, string message,
            TextSpan span)
        {
            DiagnosticLevel = diagnosticLevel;
            Diagnostics = diagnostics;
            Message = message;
            Span = span;
        }

        public override string ToString()
        {
            return
                $"{Message} at ({Span.StartLine}, {Span.StartPosition})\n{Diagnostics.ScriptString.GetSpan(Span)}";
        }

        public string GetDiagnosticPosition()
        {
            return $"({Span.StartLine},{Span.StartPosition})";
        }

        public string LineBeforeError()
        {
            return Diagnostics.ScriptString.GetSpan(Span.StartLine, 0, Span.StartLine, Span.StartPosition);
        }

        /// <summary>
        /// When the error lies within i characters of the line start, the start column goes
        /// negative and GetSpan clamps it to 0, so fewer than i characters come back.
        /// </summary>
        public string BeforeError(int i = 5)
        {
            return Diagnostics.ScriptString.GetSpan(Span.StartLine, Span.StartPosition - i, Span.StartLine,
                Span.StartPosition);
        }

        public string AtError()
        {
            return Diagnostics.ScriptString.GetSpan(Span);
        }
        
        public string LineAfterError()
        {
            // GetSpan clamps the end column to the line length, so this yields the rest of the end
            // line after the span.
            return Diagnostics.ScriptString.GetSpan(Span.EndLine, Span.EndPosition, Span.EndLine, 10000);
        }

        public string AfterError(int i = 5)
        {
            return Diagnostics.ScriptString.GetSpan(Span.EndLine, Span.EndPosition, Span.EndLine, Span.EndPosition + i);
        }
    }
}

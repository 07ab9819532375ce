using System.Linq;
using System.Threading.Tasks;
using LanguageServer.VsCode.Contracts;
using LanguageServer.VsCode.Server;
using Upsilon;
using Upsilon.Text;

namespace UpsilonLanguageServer
{
    public static class DiagnosticProvider
    {
        /// <summary>
        /// One module cache for all documents, so a changed module is cleared for all of them at once.
        /// </summary>
        private static readonly ModuleHandler Modules = new ModuleHandler();

        /// <summary>
        /// Parses and binds the document, keeps the bound script on the session document, and gives its
        /// errors and warnings, at most maxNumberOfProblems of them.
        /// </summary>
        public static Task<Diagnostic[]> LintDocument(TextDocument document, SessionDocument sessionDocument,
            int maxNumberOfProblems, string moduleDirectory)
        {
            var options = new ScriptOptions
            {
                ThrowExceptionOnError = false,
                SaveDataComments = true,
                ScriptLoader = new ScriptLoader {ModulesPath = moduleDirectory},
                ModuleHandler = Modules
            };
            var script = Executor.ParseInput(document.Content, options);
            sessionDocument.SetBound(script.Bind(), script.ScriptString);

            var diagnostics = script.Diagnostics.Errors.Select(x => Convert(x, DiagnosticSeverity.Error))
                .Concat(script.Diagnostics.Warnings.Select(x => Convert(x, DiagnosticSeverity.Warning)))
                .Take(maxNumberOfProblems).ToArray();
            return Task.FromResult(diagnostics);
        }

        private static Diagnostic Convert(DiagnosticsMessage message, DiagnosticSeverity severity)
        {
            TextSpan span = message.Span;
            var range = new Range(new Position(span.StartLine, span.StartPosition), new Position(span.EndLine, span.EndPosition));
            return new Diagnostic(severity, range, "Upsilon", message.Message);
        }
    }
}

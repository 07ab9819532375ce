/*
 * Keeps one open document's text with the script last bound from it, and lets callers wait for
 * binding to catch up with edits. NotifyChanges applies edits, installs a new pending completion
 * source and raises DocumentChanged. SetBound stores the results and completes whichever source is
 * current. Bound and SourceText stay null, and BoundTask pending, until the first SetBound.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LanguageServer.VsCode.Contracts;
using LanguageServer.VsCode.Server;
using Upsilon.Binder;
using Upsilon.Text;

namespace UpsilonLanguageServer
{
    /// <summary>
    /// An open document, with the script last bound from it.
    /// </summary>
    public class SessionDocument
    {
        private TaskCompletionSource<bool> _bound = new TaskCompletionSource<bool>();

        public SessionDocument(TextDocumentItem document)
        {
            Document = TextDocument.Load(document);
        }

        public TextDocument Document { get; private set; }
        public BoundScript Bound { get; private set; }
        public SourceText SourceText { get; private set; }

        /// <summary>
        /// Completes once the latest text is bound.
        /// </summary>
        public Task BoundTask => _bound.Task;

        public event EventHandler DocumentChanged;

        public void NotifyChanges(IEnumerable<TextDocumentContentChangeEvent> changes)
        {
            Document = Document.ApplyChanges(changes);
            // Replaced before the event fires, so a wait begun after this edit waits for the new
            // text to be bound.
            _bound = new TaskCompletionSource<bool>();
            DocumentChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void SetBound(BoundScript bound, SourceText sourceText)
        {
            Bound = bound;
            SourceText = sourceText;
            // TrySetResult is used, so a repeated SetBound for the same text does not throw.
            _bound.TrySetResult(true);
        }
    }
}

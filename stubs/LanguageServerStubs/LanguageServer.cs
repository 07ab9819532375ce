// Stand-in for the NuGet package CXuesong.LanguageServer.VsCode (namespaces LanguageServer.VsCode, .Contracts,
// .Contracts.Client, .Server), which the registry here does not serve: only the members the language server
// calls, written from its calls. The contract classes serialize in the protocol's camelCase JSON shape.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using JsonRpc.Standard.Server;
using LanguageServer.VsCode.Contracts;
using Newtonsoft.Json.Linq;

namespace LanguageServer.VsCode
{
    public static class LanguageServerExtensions
    {
        /// <summary>
        /// A document the editor has not saved to a file yet.
        /// </summary>
        public static bool IsUntitled(Uri uri) => uri.Scheme == "untitled";
    }
}

namespace LanguageServer.VsCode.Contracts
{
    public class Position
    {
        public Position()
        {
        }

        public Position(int line, int character)
        {
            Line = line;
            Character = character;
        }

        public int Line { get; set; }
        public int Character { get; set; }
    }

    public class Range
    {
        public Range()
        {
        }

        public Range(Position start, Position end)
        {
            Start = start;
            End = end;
        }

        public Position Start { get; set; }
        public Position End { get; set; }
    }

    public class TextDocumentIdentifier
    {
        public Uri Uri { get; set; }
    }

    public class TextDocumentItem
    {
        public Uri Uri { get; set; }
        public string LanguageId { get; set; }
        public int Version { get; set; }
        public string Text { get; set; }
    }

    public class TextDocumentContentChangeEvent
    {
        /// <summary>
        /// The range the text replaces; null when the text is the whole new document.
        /// </summary>
        public Range Range { get; set; }
        public string Text { get; set; }
    }

    public enum TextDocumentSaveReason
    {
        Manual = 1,
        AfterDelay = 2,
        FocusOut = 3
    }

    public enum TextDocumentSyncKind
    {
        None = 0,
        Full = 1,
        Incremental = 2
    }

    public enum MessageType
    {
        Error = 1,
        Warning = 2,
        Info = 3,
        Log = 4
    }

    public enum DiagnosticSeverity
    {
        Error = 1,
        Warning = 2,
        Information = 3,
        Hint = 4
    }

    public class Diagnostic
    {
        public Diagnostic(DiagnosticSeverity severity, Range range, string source, string message)
        {
            Severity = severity;
            Range = range;
            Source = source;
            Message = message;
        }

        public DiagnosticSeverity Severity { get; set; }
        public Range Range { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
    }

    public class Hover
    {
        public string Contents { get; set; }
    }

    public class ParameterInformation
    {
        public ParameterInformation(string label, string documentation)
        {
            Label = label;
            Documentation = documentation;
        }

        public string Label { get; set; }
        public string Documentation { get; set; }
    }

    public class SignatureInformation
    {
        public SignatureInformation(string label, string documentation, IList<ParameterInformation> parameters)
        {
            Label = label;
            Documentation = documentation;
            Parameters = parameters;
        }

        public string Label { get; set; }
        public string Documentation { get; set; }
        public IList<ParameterInformation> Parameters { get; set; }
    }

    public class SignatureHelp
    {
        public SignatureHelp()
        {
        }

        public SignatureHelp(IList<SignatureInformation> signatures, int activeSignature, int activeParameter)
        {
            Signatures = signatures;
            ActiveSignature = activeSignature;
            ActiveParameter = activeParameter;
        }

        public IList<SignatureInformation> Signatures { get; set; } = new List<SignatureInformation>();
        public int ActiveSignature { get; set; }
        public int ActiveParameter { get; set; }
    }

    /// <summary>
    /// This stub declares five completion kinds, and these five keep the protocol's numbers. The
    /// library's enum, following the protocol, also has Constructor, Field, Class and the rest.
    /// </summary>
    public enum CompletionItemKind
    {
        Text = 1,
        Method = 2,
        Function = 3,
        Variable = 6,
        Enum = 13
    }

    public enum InsertTextFormat
    {
        PlainText = 1,
        Snippet = 2
    }

    public class CompletionItem
    {
        public CompletionItem()
        {
        }

        public CompletionItem(string label, CompletionItemKind kind, string detail, string documentation, JToken data)
        {
            Label = label;
            Kind = kind;
            Detail = detail;
            Documentation = documentation;
            Data = data;
        }

        public string Label { get; set; }
        public CompletionItemKind Kind { get; set; }
        public string Detail { get; set; }
        public string Documentation { get; set; }
        public string InsertText { get; set; }
        public InsertTextFormat? InsertTextFormat { get; set; }
        public JToken Data { get; set; }
    }

    public class CompletionList
    {
        public CompletionList(IEnumerable<CompletionItem> items, bool isIncomplete = false)
        {
            Items = items.ToList();
            IsIncomplete = isIncomplete;
        }

        public bool IsIncomplete { get; set; }
        public IList<CompletionItem> Items { get; set; }
    }

    public class CompletionContext
    {
        public int TriggerKind { get; set; }
        public string TriggerCharacter { get; set; }
    }

    public enum FileChangeType
    {
        Created = 1,
        Changed = 2,
        Deleted = 3
    }

    public class FileEvent
    {
        public Uri Uri { get; set; }
        public FileChangeType Type { get; set; }
    }

    /// <summary>
    /// Empty in this stub, so any capabilities bound to it are dropped. The library's class carries
    /// the workspace and text-document capabilities the protocol defines.
    /// </summary>
    public class ClientCapabilities
    {
    }

    public class SignatureHelpOptions
    {
        public SignatureHelpOptions(IEnumerable<char> triggerCharacters) =>
            TriggerCharacters = triggerCharacters.Select(x => x.ToString()).ToList();

        public IList<string> TriggerCharacters { get; set; }
    }

    public class CompletionOptions
    {
        public CompletionOptions(bool resolveProvider, IEnumerable<char> triggerCharacters)
        {
            ResolveProvider = resolveProvider;
            TriggerCharacters = triggerCharacters.Select(x => x.ToString()).ToList();
        }

        public bool ResolveProvider { get; set; }
        public IList<string> TriggerCharacters { get; set; }
    }

    public class TextDocumentSyncOptions
    {
        public bool OpenClose { get; set; }
        public bool WillSave { get; set; }
        public TextDocumentSyncKind Change { get; set; }
    }

    /// <summary>
    /// Only four capabilities exist here, so a server built on this stub can announce no others.
    /// The library's class, like the protocol, also has definition, references, formatting and
    /// other providers.
    /// </summary>
    public class ServerCapabilities
    {
        public bool HoverProvider { get; set; }
        public SignatureHelpOptions SignatureHelpProvider { get; set; }
        public CompletionOptions CompletionProvider { get; set; }
        public TextDocumentSyncOptions TextDocumentSync { get; set; }
    }

    public class InitializeResult
    {
        public InitializeResult(ServerCapabilities capabilities) => Capabilities = capabilities;

        public ServerCapabilities Capabilities { get; set; }
    }
}

namespace LanguageServer.VsCode.Contracts.Client
{
    /// <summary>
    /// Sends notifications to the editor.
    /// </summary>
    public class ClientProxy
    {
        public ClientProxy(JsonRpcStreamHost host)
        {
            Window = new WindowProxy(host);
            Document = new DocumentProxy(host);
        }

        public WindowProxy Window { get; }
        public DocumentProxy Document { get; }

        public class WindowProxy
        {
            private readonly JsonRpcStreamHost _host;
            internal WindowProxy(JsonRpcStreamHost host) => _host = host;

            public Task ShowMessage(MessageType type, string message) =>
                _host.SendNotificationAsync("window/showMessage", new {type, message});
        }

        public class DocumentProxy
        {
            private readonly JsonRpcStreamHost _host;
            internal DocumentProxy(JsonRpcStreamHost host) => _host = host;

            public Task PublishDiagnostics(Uri uri, ICollection<Diagnostic> diagnostics) =>
                _host.SendNotificationAsync("textDocument/publishDiagnostics", new {uri, diagnostics});
        }
    }
}

namespace LanguageServer.VsCode.Server
{
    /// <summary>
    /// The text of an open document; changes give a new TextDocument.
    /// </summary>
    public class TextDocument
    {
        public TextDocument(Uri uri, string languageId, int version, string content)
        {
            Uri = uri;
            LanguageId = languageId;
            Version = version;
            Content = content;
        }

        public static TextDocument Load(TextDocumentItem item) =>
            new TextDocument(item.Uri, item.LanguageId, item.Version, item.Text);

        public Uri Uri { get; }
        public string LanguageId { get; }
        public int Version { get; }
        public string Content { get; }

        /// <summary>
        /// Applies the changes in order: a change with a range replaces that range, one without replaces all.
        /// </summary>
        public TextDocument ApplyChanges(IEnumerable<TextDocumentContentChangeEvent> changes)
        {
            var content = new StringBuilder(Content);
            foreach (var change in changes)
            {
                if (change.Range == null)
                {
                    content.Clear().Append(change.Text);
                    continue;
                }
                var text = content.ToString();
                var start = OffsetAt(text, change.Range.Start);
                var end = OffsetAt(text, change.Range.End);
                content.Remove(start, end - start).Insert(start, change.Text);
            }
            return new TextDocument(Uri, LanguageId, Version + 1, content.ToString());
        }

        private static int OffsetAt(string text, Position position)
        {
            var offset = 0;
            for (var line = 0; line < position.Line && offset < text.Length; line++)
            {
                var next = text.IndexOf('\n', offset);
                if (next < 0)
                    return text.Length;
                offset = next + 1;
            }
            return Math.Min(offset + position.Character, text.Length);
        }
    }
}

/*
 * Base class for the JSON-RPC services, giving each handler the language server session of the
 * current request, its client proxy, and lookup of open documents by URI or identifier.
 */
using System;
using Upsilon;
using Upsilon.BaseTypes;
using JsonRpc.Standard.Server;
using LanguageServer.VsCode;
using LanguageServer.VsCode.Contracts;
using LanguageServer.VsCode.Contracts.Client;
using LanguageServer.VsCode.Server;

namespace UpsilonLanguageServer.Services
{
    public class UpsilonLanguageServiceBase : JsonRpcService
    {
        protected LanguageServerSession Session => RequestContext.Features.Get<LanguageServerSession>();
        protected ClientProxy Client => Session.Client;

        protected TextDocument GetDocument(Uri uri)
        {
            // Returns null for a document that is not open.
            if (Session.Documents.TryGetValue(uri, out var doc))
                return doc.Document;
            return null;
        }

        protected TextDocument GetDocument(TextDocumentIdentifier id) => GetDocument(id.Uri);
    }
}

/*
 * Answers the per-document requests of the language server using the bound tree produced for each
 * open document. DidOpen stores a SessionDocument in the session and wires up linting, so
 * diagnostics are published on open and after changes; DidChange forwards edits to that document,
 * and DidClose removes it. Hover, SignatureHelp and Completion look the document up by URI and
 * search its bound tree at the cursor, and the last two first wait for the document to be bound.
 * Completion items built here carry a varCount value that completionItem/resolve later turns into
 * a snippet.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JsonRpc.Standard.Contracts;
using JsonRpc.Standard.Server;
using LanguageServer.VsCode;
using LanguageServer.VsCode.Contracts;
using LanguageServer.VsCode.Server;
using Newtonsoft.Json.Linq;
using Upsilon.BoundTypes;
using Upsilon.Binder;
using Upsilon.Binder.VariableSymbols;
using Upsilon.Utilities;

namespace UpsilonLanguageServer.Services
{
    [JsonRpcScope(MethodPrefix = "textDocument/")]
    public class TextDocumentService : UpsilonLanguageServiceBase
    {
        [JsonRpcMethod]
        public async Task<Hover> Hover(TextDocumentIdentifier textDocument, Position position, CancellationToken ct)
        {
            // Unlike SignatureHelp and Completion, this does not wait on WaitForDocumentBound;
            // with no bound tree or source text it returns an empty hover.
            if (Session.Documents.TryGetValue(textDocument.Uri, out var doc))
            {
                if (doc.Bound != null
                    && doc.SourceText != null)
                {
                    var findNode = SearchHelper.GetBottomNodeAtPosition(doc.Bound, position.Line, position.Character);
                    if (findNode != null)
                    {
                        // Sections are separated by blank lines and start with the node kind;
                        // after the Type line for expressions, only one branch of the if/else-if
                        // chain below adds its sections.
                        var contents = new StringBuilder($"Kind: {findNode.Kind}");
                        if (findNode is BoundExpression expression)
                        {
                            contents.Append($"\n\nType: {expression.ValueType}");
                        }

                        if (findNode is BoundVariableSymbol variableSymbol)
                        {
                            if (variableSymbol.VariableSymbol.CommentValue != null)
                            {
                                // Comment lines are joined with two trailing spaces before each
                                // newline, which Markdown renders as a line break.
                                contents.Append("\n\n" + string.Join("  \n", variableSymbol.VariableSymbol.CommentValue));
                            }

                            if (variableSymbol.VariableSymbol is FunctionVariableSymbol function)
                            {
                                // Only the first function option is described, even when the
                                // symbol has several.
                                contents.Append($"\n\nReturns: {function.FunctionOption.First().ResultType}");
                            }
                        }
                        else if (findNode is BoundVariableAssignment variableAssignment)
                        {
                            contents.Append($"\n\nType: {variableAssignment.Variable.ValueType}");
                        }
                        else if (findNode is BoundFunctionExpression functionExpression)
                        {
                            contents.Append($"\n\nReturns: {functionExpression.ReturnType}");
                        }
                        else if (findNode is BoundFunctionCallExpression functionCall)
                        {
                            contents.Append($"\n\nParameters: {string.Join(", ", functionCall.Parameters.Select(x => x.ValueType))}");
                            contents.Append($"\n\nReturns: {functionCall.ValueType}");
                        }

                        return new Hover()
                        {
                            Contents = contents.ToString(),
                        };
                    }
                }
            }

            return new Hover();
        }
        
        [JsonRpcMethod]
        public async Task<SignatureHelp> SignatureHelp(TextDocumentIdentifier textDocument,
            Position position)
        {
            if (Session.Documents.TryGetValue(textDocument.Uri, out var doc))
            {
                await Utility.WaitForDocumentBound(doc);
                if (doc.Bound != null && doc.SourceText != null)
                {
                    var findNode = SearchHelper.GetBottomNodeAtPosition(doc.Bound, position.Line, position.Character);
                    if (findNode != null)
                    {
                        // Help is given only when the deepest node is a call. The called
                        // identifier is resolved without a scope, and only internal functions
                        // produce a signature, so script functions get empty help.
                        if (findNode.Kind == BoundKind.BoundFunctionCallExpression)
                        {
                            var functionCall = (BoundFunctionCallExpression) findNode;
                            var identifier = functionCall.Identifier;
                            var symbol = Upsilon.Binder.Binder.ResolveVariable(identifier, null);
                            if (symbol is InternalFunctionVariableSymbol internalFunction)
                            {
                                // Parameters come from the first option only and are labelled as
                                // name (valid types). The active signature is 0 and the active
                                // parameter is the number of arguments already bound in the call,
                                // so with two bound arguments the third parameter is highlighted.
                                return new SignatureHelp(new List<SignatureInformation>()
                                {
                                    new SignatureInformation(symbol.Name,
                                        symbol.CommentValue != null ? string.Join("   \n", symbol.CommentValue) : "",
                                        ((InternalFunctionVariableOption) internalFunction.FunctionOption.First()).FunctionParameters.Select(x =>
                                            new ParameterInformation("", $"{x.Name} ({x.ValidTypes})")).ToList())
                                }, 0, functionCall.Parameters.Length);
                            }
                        }
                    }
                }
            }

            return new SignatureHelp();
        }

        [JsonRpcMethod(IsNotification = true)]
        public async Task DidOpen(TextDocumentItem textDocument)
        {
            var doc = new SessionDocument(textDocument);
            
            // Captured once so the handler, which runs on later changes after this request, uses
            // this session instead of reading RequestContext again.
            var session = Session;
            doc.DocumentChanged += async (sender, args) => {
                var sessionDocument = (SessionDocument) sender;
                var document = sessionDocument.Document;
                var diagnostics = DiagnosticProvider.LintDocument(document,
                    sessionDocument, session.Settings.MaxNumberOfProblems, session.Settings.ModuleDirectory);
                // A document closed before linting finished is no longer in the session, so its
                // diagnostics are dropped rather than published after DidClose.
                if (session.Documents.ContainsKey(document.Uri))
                    await session.Client.Document.PublishDiagnostics(document.Uri, await diagnostics);
            };

            // TryAdd keeps an existing entry for the same URI, in which case the new document and
            // its handler are not stored, though it is still linted and published below.
            Session.Documents.TryAdd(textDocument.Uri, doc);
            var diag = DiagnosticProvider.LintDocument(doc.Document,
                doc, Session.Settings.MaxNumberOfProblems, session.Settings.ModuleDirectory);

            await Client.Document.PublishDiagnostics(textDocument.Uri, await diag);
        }

        [JsonRpcMethod(IsNotification = true)]
        public void DidChange(TextDocumentIdentifier textDocument, ICollection<TextDocumentContentChangeEvent> contentChanges)
        {
            // The indexer throws for a URI that was never opened; re-linting happens in the
            // DocumentChanged handler set in DidOpen, not here.
            Session.Documents[textDocument.Uri].NotifyChanges(contentChanges);
        }
        
        /// <summary>
        /// Left empty; the method exists because Initialize advertises WillSave in its sync
        /// options.
        /// </summary>
        [JsonRpcMethod(IsNotification = true)]
        public void WillSave(TextDocumentIdentifier textDocument, TextDocumentSaveReason reason)
        {
        }

        [JsonRpcMethod(IsNotification = true)]
        public async Task DidClose(TextDocumentIdentifier textDocument)
        {
            // Diagnostics are cleared only for untitled documents, and removing the entry also
            // stops pending change handlers from publishing for this URI.
            if (LanguageServerExtensions.IsUntitled(textDocument.Uri))
            {
                await Client.Document.PublishDiagnostics(textDocument.Uri, Array.Empty<Diagnostic>());
            }
            Session.Documents.TryRemove(textDocument.Uri, out _);
        }

        [JsonRpcMethod]
        public async Task<CompletionList> Completion(TextDocumentIdentifier textDocument,
            Position position, CompletionContext context)
        {
            // A missing or unbound document yields an empty, complete list.
            if (!Session.Documents.TryGetValue(textDocument.Uri, out var doc))
                return new CompletionList(Array.Empty<CompletionItem>(), false);
            await Utility.WaitForDocumentBound(doc);
            if (doc.Bound == null)
                return new CompletionList(Array.Empty<CompletionItem>(), false);
            using (var nodeIterator = doc.Bound.GetNodeAtPosition(position.Line, position.Character).GetEnumerator())
            {
                if (nodeIterator.MoveNext())
                {
                    var node = nodeIterator.Current;
                    // The first node is the one under the cursor; unless it is an index expression
                    // or a block, the next node, presumably its parent, is used so that "a." resolves
                    // as the index expression.
                    if (!(node is BoundFullStopIndexExpression) && node.Kind!=BoundKind.BoundBlockStatement && nodeIterator.MoveNext())
                    {
                        node = nodeIterator.Current;
                    }

                    // For a.b completion the left side a is resolved to its symbol; if it has no
                    // members to list, completion falls back to the variables in scope below.
                    if (node is BoundFullStopIndexExpression indexExpression)
                    {
                        var expression = indexExpression.Expression;
                        var variableSymbol = Upsilon.Binder.Binder.ResolveVariable(expression, null);
                        var result = await GetListFromVariableSymbol(variableSymbol);
                        if (result != null)
                        {
                            return result;
                        }
                    }
                }
            }

            // Lists every variable visible from the innermost scope at the cursor; with no scope
            // an empty list is returned.
            var scope = SearchHelper.GetScopeAt(doc.Bound, position.Line, position.Character);
            var variables = SearchHelper.GetBoundScopeVisibleVariables(scope);
            if (scope != null)
            {
                return new CompletionList(variables.Select(x =>
                {
                    var (_, value) = x;
                    return BuildItem(value);
                }));
            }

            return new CompletionList(Array.Empty<CompletionItem>(), false);
        }

        /// <summary>
        /// Returns the properties of a user data type definition or the fields of a table symbol,
        /// and null for any other symbol so the caller can fall back to scope completion.
        /// </summary>
        private static async Task<CompletionList> GetListFromVariableSymbol(VariableSymbol variableSymbol)
        {
            if (variableSymbol is UserDataVariableSymbol userDataSymbol && 
                userDataSymbol.BoundTypeDefinition is UserDataBoundTypeDefinition typeDefinition)
            {
                return new CompletionList(typeDefinition.Properties.Select(x =>
                {
                    var (_, value) = x;
                    return BuildItem(value);
                }));
            }

            if (variableSymbol is TableVariableSymbol tableSymbol)
            {
                return new CompletionList(tableSymbol.Variables.Select(x =>
                {
                    var (_, value) = x;
                    return BuildItem(value);
                }));
            }

            return null;
        }

        /// <summary>
        /// Maps a symbol to a completion item whose detail is its type name and whose documentation
        /// is its comment lines. Functions get a varCount in data for completionItem/resolve:
        /// internal functions count only the required parameters of their first option, and script
        /// functions count all parameters of theirs. For an internal f(a, b, optional c), varCount
        /// is 2 and resolve inserts f($1, $0). User data enums are marked as Enum, and everything
        /// else stays Variable.
        /// </summary>
        private static CompletionItem BuildItem(VariableSymbol symbol)
        {
            var kind = CompletionItemKind.Variable;
            var data = new JObject();
            var documentation = symbol.CommentValue != null ? string.Join("  \n", symbol.CommentValue) : "";
            if (symbol is FunctionVariableSymbol functionVariableSymbol)
            {
                kind = CompletionItemKind.Function;
                if (functionVariableSymbol is InternalFunctionVariableSymbol internalVar)
                {
                    data.Add("varCount", ((InternalFunctionVariableOption) internalVar.FunctionOption.First()).FunctionParameters.Where(x => !x.IsOptional).Count());
                } else if (functionVariableSymbol is ScriptFunctionVariableSymbol scriptVar)
                {
                    data.Add("varCount", ((ScriptFunctionVariableOption) scriptVar.FunctionOption.First()).Parameters.Length);
                }
            } else if (symbol is UserDataVariableSymbol userDataSymbol)
            {
                if (userDataSymbol.TypeContainer == Upsilon.BaseTypes.Type.Function)
                {
                }
                else if (userDataSymbol.TypeContainer == Upsilon.BaseTypes.Type.UserData)
                {
                    if (userDataSymbol.BoundTypeDefinition is UserDataBoundEnumDefinition)
                    {
                        kind = CompletionItemKind.Enum;
                    }
                }
            }

            return
                new CompletionItem(symbol.Name,
                    kind,
                    symbol.TypeContainer.ToString(),
                    documentation,
                    data);
        }

        /// <summary>
        /// Builds an item for a member of a user data type. A function-typed property is treated as
        /// a method, and its varCount counts the required parameters of its first option.
        /// Properties carry no documentation.
        /// </summary>
        private static CompletionItem BuildItem(UserDataBoundProperty property)
        {
            var kind = CompletionItemKind.Variable;
            var data = new JObject();
            if (property.Type == Upsilon.BaseTypes.Type.Function)
            {
                var method = (UserDataBoundMethod) property;
                kind = CompletionItemKind.Function;
                data.Add("varCount", method.Options.First().Parameters.Where(x => !x.IsOptional).Count());
            }

            return
                new CompletionItem(property.Name,
                    kind,
                    property.Type.ToString(),
                    "",
                    data);
        }
    }
}

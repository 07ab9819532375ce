/*
 * Fills in the text a completion item inserts when the client resolves it, turning function items
 * into snippet calls with one tab stop per required argument.
 */
using System;
using JsonRpc.Standard.Contracts;
using JsonRpc.Standard.Server;
using LanguageServer.VsCode.Contracts;
using Newtonsoft.Json.Linq;
// ReSharper disable UnusedAutoPropertyAccessor.Global
// ReSharper disable UnusedAutoPropertyAccessor.Local

namespace UpsilonLanguageServer.Services
{
    [JsonRpcScope(MethodPrefix = "completionItem/")]
    public class CompletionItemService : UpsilonLanguageServiceBase
    {
        [JsonRpcMethod(AllowExtensionData = true)]
        public CompletionItem Resolve()
        {
            var completionItem = RequestContext.Request.Parameters.ToObject<CompletionItem>(Utility.CamelCaseJsonSerializer);
            completionItem.InsertText = completionItem.Label;
            if (completionItem.Kind == CompletionItemKind.Function)
            {
                var data = (JObject) completionItem.Data;
                // BuildItem writes this key as varCount, and the lookup ignores case.
                int? varCount = data.GetValue("varcount", StringComparison.InvariantCultureIgnoreCase)?.ToObject<int>();
                completionItem.InsertText += "(";
                // Placeholders count down from varCount - 1 to 0 and are separated by commas, so
                // for varCount 3 a label f becomes f($2, $1, $0). A missing varcount leaves i
                // null, so the loop never runs and f() is inserted.
                for (var i = varCount - 1; i >= 0; --i)
                {
                    if (i != varCount - 1)
                        completionItem.InsertText += ", ";
                    completionItem.InsertText += $"${i}";
                }

                completionItem.InsertText += ")";
            }

            completionItem.InsertTextFormat = InsertTextFormat.Snippet;
            return completionItem;
        }
    }
}

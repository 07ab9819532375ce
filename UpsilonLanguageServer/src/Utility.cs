/*
 * Holds a Newtonsoft serializer that writes camelCase property names and a wait on a document's
 * binding. That wait takes the BoundTask current at call time, so edits made afterwards are not
 * waited for.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UpsilonLanguageServer
{
    public static class Utility
    {
        public static readonly JsonSerializer CamelCaseJsonSerializer = new JsonSerializer
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };

        /// <summary>
        /// Waits until the document's latest text is bound.
        /// </summary>
        public static Task WaitForDocumentBound(SessionDocument document)
        {
            return document.BoundTask;
        }
    }
}

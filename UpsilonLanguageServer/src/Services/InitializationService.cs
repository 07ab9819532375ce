/*
 * Handles the lifecycle requests of the language server: startup, shutdown, exit and request
 * cancellation. Initialize records the workspace root and loads optional type, static variable and
 * reference definitions from the workspace's .upsilon folder. It also resolves the module
 * directory against the root and then reports which features the server offers. Shutdown and Exit
 * both stop the session.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using JsonRpc.Standard;
using JsonRpc.Standard.Contracts;
using JsonRpc.Standard.Server;
using LanguageServer.VsCode.Contracts;
using Newtonsoft.Json.Linq;
using UpsilonLanguageServer.ReferenceHandler;

namespace UpsilonLanguageServer.Services
{
    public class InitializationService : UpsilonLanguageServiceBase
    {
        [JsonRpcMethod(AllowExtensionData = true)]
        public InitializeResult Initialize(int processId, Uri rootUri, 
            ClientCapabilities capabilities, JToken initializationOptions = null, string trace = null)
        {
            try
            {
                // Stays null when the client opens no folder, and every file load below is then
                // skipped.
                WorkspaceService.RootUri = rootUri?.LocalPath;
                if (rootUri != null)
                {
                    string upsilonDirectory = $"{rootUri.LocalPath}/.upsilon";

                    string typesLocation = $"{upsilonDirectory}/types.json";
                    if (File.Exists(typesLocation))
                    {
                        BoundTypeParser.LoadBoundTypes(File.ReadAllText(typesLocation));
                    }

                    string staticLocation = $"{upsilonDirectory}/static.json";
                    if (File.Exists(staticLocation))
                    {
                        BoundTypeParser.LoadStaticVariables(File.ReadAllText(staticLocation));
                    }
                
                    // Path.Combine returns the configured directory unchanged when it is already
                    // absolute; a relative one becomes absolute under the workspace root.
                    Session.Settings.ModuleDirectory = new DirectoryInfo(Path.Combine(rootUri.LocalPath, Session.Settings.ModuleDirectory)).FullName;

                    string referenceLocation = $"{upsilonDirectory}/references.json";
                    if (File.Exists(referenceLocation))
                    {
                        LoadReferenceLibraries.ReloadReferences(
                            WorkspaceService.RootUri, 
                            File.ReadAllText(referenceLocation));
                    }

                }
            }
            catch (Exception e)
            {
                // A failure while loading is only shown to the user, and the capabilities below
                // are still returned, so the session continues.
                Client.Window.ShowMessage(MessageType.Error, e.ToString());
            }
            // Signature help is requested on '(' and ',' and completion on '.', with resolve
            // enabled so items reach completionItem/resolve; incremental sync means DidChange
            // receives only the edited ranges.
            var serverCapabilities = new ServerCapabilities()
            {
                HoverProvider = true,
                SignatureHelpProvider = new SignatureHelpOptions(new[] {'(', ','}),
                CompletionProvider = new CompletionOptions(true, "."),
                TextDocumentSync = new TextDocumentSyncOptions()
                {
                    OpenClose = true,
                    WillSave = true,
                    Change = TextDocumentSyncKind.Incremental
                }
            };
            
            return new InitializeResult(serverCapabilities);
        }

        [JsonRpcMethod(IsNotification = true)]
        public async Task Initialized()
        {
            await Client.Window.ShowMessage(MessageType.Info, "Upsilon Language Server Initialized");
        }
        
        [JsonRpcMethod]
        public void Shutdown()
        {
            Session.StopServer();
        }

        [JsonRpcMethod(IsNotification = true)]
        public void Exit()
        {
            Client.Window.ShowMessage(MessageType.Info, "Upsilon Language Server exited");
            Session.StopServer();
        }

        /// <summary>
        /// Named explicitly because the protocol method starts with $/ and does not match the C#
        /// name.
        /// </summary>
        [JsonRpcMethod("$/cancelRequest", IsNotification = true)]
        public void CancelRequest(MessageId id)
        {
            RequestContext.Features.Get<IRequestCancellationFeature>().TryCancel(id);
        }
    }
}

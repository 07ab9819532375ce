/*
 * Handles workspace notifications from the editor client: configuration changes and watched-file
 * events. Each handler updates Session state or reloads type data, then relints the affected open
 * documents with DiagnosticProvider and publishes the results to the client. Module scripts, Lua
 * files, and the types.json, static.json and references.json files each take their own branch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LanguageServer.VsCode.Contracts;
using UpsilonLanguageServer.ReferenceHandler;
using JsonRpc.Standard.Contracts;

namespace UpsilonLanguageServer.Services
{
    [JsonRpcScope(MethodPrefix = "workspace/")]
    public class WorkspaceService : UpsilonLanguageServiceBase
    {
        
        /// <summary>
        /// Workspace root path; both the module directory and the reference paths are resolved
        /// against it, so it must be set before these handlers run.
        /// </summary>
        public static string RootUri { get; set; }
        
        [JsonRpcMethod(IsNotification = true)]
        public async Task DidChangeConfiguration(SettingsRoot settings)
        {
            Session.Settings = settings.UpsilonLanguageServer;
            // Turns the module directory setting into an absolute path; a setting that is already
            // absolute is kept by Path.Combine. DidChangeWatchedFiles compares watched file
            // folders against this form.
            Session.Settings.ModuleDirectory = new DirectoryInfo(Path.Combine(RootUri,Session.Settings.ModuleDirectory)).FullName;
            
            // Every open document is relinted, since a new problem limit or module directory can
            // change any result.
            foreach (var doc in Session.Documents.Values)
            {
                var diag = await DiagnosticProvider.LintDocument(doc.Document, doc, Session.Settings.MaxNumberOfProblems, Session.Settings.ModuleDirectory);
                await Client.Document.PublishDiagnostics(doc.Document.Uri, diag);
            }     
        }

        /// <summary>
        /// Handles each file event on its own: module script changes relint their dependants,
        /// deletions clear diagnostics, and type or reference files reload their data and relint
        /// everything.
        /// </summary>
        [JsonRpcMethod(IsNotification = true)]
        public async Task DidChangeWatchedFiles(ICollection<FileEvent> changes)
        {

            foreach (var change in changes)
            {
                // Non-file URIs have no local path to test.
                if(change.Uri.IsFile == false)
                    continue;
                
                var localPath = change.Uri.LocalPath;
                
                if (String.Equals(Path.GetExtension(localPath), ".yup", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Exact ordinal match on the folder, so only scripts directly in the module
                    // directory take this branch.
                    if (String.Equals(Path.GetDirectoryName(localPath), Session.Settings.ModuleDirectory))
                    {
                        var name = Path.GetFileNameWithoutExtension(localPath);
                        // The module cache is reached through any bound document; with none bound
                        // there is nothing to clear.
                        var firstScript = Session.Documents.Values.FirstOrDefault(x => x.Bound != null);
                        
                        // clear cache so new modules are loaded
                        firstScript?.Bound.Script.Options.ModuleHandler.ClearCachedModule(name);
                        
                        // A deleted module file gets an empty diagnostics set here, and the same
                        // again below.
                        if (change.Type == FileChangeType.Deleted)
                        {
                            // send empty diagnostic
                            await Client.Document.PublishDiagnostics(change.Uri, new Diagnostic[0]);
                        }
                        
                        // some module changed, all scripts that has this module as dependency should be relinted now
                        foreach (var doc in Session.Documents.Values)
                        {
                            if(doc.Bound == null)
                                continue;
                            
                            // Only documents whose bound script lists this module name, compared
                            // case-sensitively, are relinted.
                            if (doc.Bound.Script.ModuleDependencies.Any(x => String.Equals(x, name)) == false)
                                continue;
                            
                            
                            var diag = await DiagnosticProvider.LintDocument(doc.Document, doc, Session.Settings.MaxNumberOfProblems, Session.Settings.ModuleDirectory);
                            await Client.Document.PublishDiagnostics(doc.Document.Uri, diag);

                        }
                    }

                    // Clears diagnostics for any deleted .yup file, whether or not it lay in the
                    // module directory.
                    if (change.Type == FileChangeType.Deleted)
                    {
                        // send empty diagnostic
                        await Client.Document.PublishDiagnostics(change.Uri, new Diagnostic[0]);
                    }
                }
                else if (String.Equals(Path.GetExtension(localPath), ".lua", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Lua files are never linted here; deletion only clears their diagnostics.
                    if (change.Type == FileChangeType.Deleted)
                    {
                        // send empty diagnostic
                        await Client.Document.PublishDiagnostics(change.Uri, new Diagnostic[0]);
                    }
                }
                else if (String.Equals(Path.GetExtension(localPath), ".json", StringComparison.InvariantCultureIgnoreCase))
                {
                    
                    var name = Path.GetFileName(localPath);
                    if (String.Equals(name, "types.json", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Deletion is ignored, so the types loaded earlier stay in effect.
                        if (change.Type == FileChangeType.Changed || change.Type == FileChangeType.Created)
                        {
                            BoundTypeParser.LoadBoundTypes(File.ReadAllText(localPath));
                            
                            // relint all documents
                            foreach (var doc in Session.Documents.Values)
                            {
                                var diag = await DiagnosticProvider.LintDocument(doc.Document, doc, Session.Settings.MaxNumberOfProblems, Session.Settings.ModuleDirectory);
                                await Client.Document.PublishDiagnostics(doc.Document.Uri, diag);
                            }
                        }
                    }
                    else if (String.Equals(name, "static.json", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (change.Type == FileChangeType.Changed || change.Type == FileChangeType.Created)
                        {
                            // Static variables reload only on change or creation; every open
                            // document is relinted afterwards because any of them may use the
                            // globals.
                            BoundTypeParser.LoadStaticVariables(File.ReadAllText(localPath));
                            
                            // relint all documents
                            foreach (var doc in Session.Documents.Values)
                            {
                                var diag = await DiagnosticProvider.LintDocument(doc.Document, doc, Session.Settings.MaxNumberOfProblems, Session.Settings.ModuleDirectory);
                                await Client.Document.PublishDiagnostics(doc.Document.Uri, diag);
                            }
                        }
                    
                    }
                    else if (String.Equals(name, "references.json"))
                    {
                        // Unlike the other two files, references.json is matched case-sensitively
                        // and handled for every change type. Any failure while loading, such as a
                        // missing library, is shown to the user as an error message instead of
                        // ending the handler.
                        try
                        {
                            LoadReferenceLibraries.ReloadReferences(RootUri,File.ReadAllText(localPath));
                            
                            // relint all documents
                            foreach (var doc in Session.Documents.Values)
                            {
                                var diag = await DiagnosticProvider.LintDocument(doc.Document, doc, Session.Settings.MaxNumberOfProblems, Session.Settings.ModuleDirectory);
                                await Client.Document.PublishDiagnostics(doc.Document.Uri, diag);
                            }
                        }
                        catch (Exception e)
                        {
                            await Client.Window.ShowMessage(MessageType.Error,e.ToString());
                        }
                    }
                }
                
            }
        }
    }
}

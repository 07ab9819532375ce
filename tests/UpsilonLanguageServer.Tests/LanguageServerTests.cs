/*
 * Drives the language server over LSP through LspTestClient and checks diagnostics, hover,
 * completion and completion resolve, and signature help. It also checks reloads on configuration
 * and watched-file changes, and shutdown. Each test calls Start, which builds a fresh temporary
 * workspace with .upsilon/types.json, static.json and references.json and then sends initialize.
 * Documents are opened with didOpen, and positions are zero-based line and character pairs, as LSP
 * uses. The two host classes here are found through references.json, which lists this test
 * assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Upsilon.BaseTypes.UserData;
using Xunit;

namespace UpsilonLanguageServerTests
{
    /// <summary>
    /// Marked both as a user data type and as a static global under the same name, lsHost, so
    /// completion offers it as a global with its members.
    /// </summary>
    [UpsilonUserData("lsHost")]
    [UpsilonCreateStatic("lsHost")]
    public class LsHost
    {
        public long Level;
        public long Raise(long by) => Level + by;
    }

    /// <summary>
    /// Marked only UpsilonCreateStatic; a test checks that this alone makes it a global.
    /// </summary>
    [UpsilonCreateStatic("Clock")]
    public class Clock
    {
        public long Hour => 7;
        public long Add(long a, long b) => a + b;
    }

    public class LanguageServerTests
    {
        /// <summary>
        /// Workspace type definitions. jsonType has a number property size with a comment and a
        /// function grow that takes a number by and returns a number; jsonColour is an enum of Red
        /// and Green. Tests rewrite this text to rename or add properties.
        /// </summary>
        private const string Types = @"{
  ""jsonType"": {
    ""properties"": {
      ""size"": { ""type"": ""number"", ""comment"": ""Its size."" },
      ""grow"": { ""type"": ""function"", ""options"": [ { ""returns"": ""number"", ""parameters"": { ""by"": { ""type"": ""number"" } } } ] }
    }
  },
  ""jsonColour"": { ""__type"": ""enum"", ""values"": [ ""Red"", ""Green"" ] }
}";

        private static (LspTestClient Client, string Root) Start()
        {
            // The folder name ends in a space, so the workspace path holds a character that URIs
            // escape.
            var root = Directory.CreateTempSubdirectory("upsilon workspace ").FullName;
            var upsilon = Directory.CreateDirectory(Path.Combine(root, ".upsilon")).FullName;
            File.WriteAllText(Path.Combine(upsilon, "types.json"), Types);
            // Declares the global jsonObject with the type jsonType.
            File.WriteAllText(Path.Combine(upsilon, "static.json"), @"{ ""jsonObject"": { ""type"": ""jsonType"", ""comment"": ""A global."" } }");
            // Lists this test assembly so LsHost and Clock are loaded from it.
            File.WriteAllText(Path.Combine(upsilon, "references.json"),
                new JObject {["references"] = new JArray(typeof(LsHost).Assembly.Location)}.ToString());
            var client = new LspTestClient();
            // rootUri uses AbsoluteUri, the escaped form, so the space is sent as %20.
            var initialize = client.Request("initialize", new {processId = 1, rootUri = new Uri(root).AbsoluteUri, capabilities = new { }});
            Assert.True((bool) initialize["result"]["capabilities"]["hoverProvider"]);
            return (client, root);
        }

        private static string Open(LspTestClient client, string root, string name, string text)
        {
            // Uri.ToString gives the unescaped form, so unlike rootUri, the document URI keeps the
            // literal space.
            var uri = new Uri(Path.Combine(root, name)).ToString();
            client.Notify("textDocument/didOpen", new {textDocument = new {uri, languageId = "upsilon", version = 1, text}});
            return uri;
        }

        /// <summary>
        /// Builds the textDocument and position parameters that hover, completion and signature
        /// help share.
        /// </summary>
        private static JObject Position(string uri, int line, int character) =>
            JObject.FromObject(new {textDocument = new {uri}, position = new {line, character}});

        /// <summary>
        /// Reads result.items, so completion must answer with a list object, not a bare array.
        /// </summary>
        private static string[] Labels(JObject response) =>
            response["result"]["items"].Select(x => (string) x["label"]).ToArray();

        [Fact]
        public async Task InitializeLoadsTheWorkspaceTypesAndShutdownEndsTheServer()
        {
            var (client, root) = Start();
            var uri = Open(client, root, "a.yup", "local x = 1\n");
            Assert.Empty(client.Diagnostics(uri));

            var labels = Labels(client.Request("textDocument/completion", Position(uri, 1, 0)));
            Assert.Contains("jsonObject", labels);
            Assert.Contains("lsHost", labels);
            Assert.Contains("print", labels);
            Assert.Contains("x", labels);

            // Shutdown must answer without an error. After exit the server task is awaited, and
            // WaitAsync throws if the task has not ended within 20 seconds.
            var shutdown = client.Request("shutdown", null);
            Assert.Null(shutdown["error"]);
            client.Notify("exit", new { });
            await client.Server.WaitAsync(TimeSpan.FromSeconds(20));
        }

        [Fact]
        public void DiagnosticsFollowTheDocument()
        {
            var (client, root) = Start();
            var uri = Open(client, root, "a.yup", "local a = 1\nlocal b = a )");
            var diagnostic = Assert.Single(client.Diagnostics(uri));
            Assert.Equal(1, (int) diagnostic["range"]["start"]["line"]);
            Assert.Equal(12, (int) diagnostic["range"]["start"]["character"]);
            Assert.Equal(13, (int) diagnostic["range"]["end"]["character"]);

            // The incremental change replaces characters 11 to 13, the space and the ')', with ' +
            // 2', which gives 'local b = a + 2' and no errors.
            client.Notify("textDocument/didChange", new
            {
                textDocument = new {uri},
                contentChanges = new[] {new {range = new {start = new {line = 1, character = 11}, end = new {line = 1, character = 13}}, text = " + 2"}}
            });
            Assert.Empty(client.Diagnostics(uri));

            const string untitled = "untitled:Untitled-1";
            // An untitled URI has no file behind it but still gets diagnostics, and closing it
            // must clear them.
            client.Notify("textDocument/didOpen", new {textDocument = new {uri = untitled, languageId = "upsilon", version = 1, text = "local = 1"}});
            Assert.NotEmpty(client.Diagnostics(untitled));
            client.Notify("textDocument/didClose", new {textDocument = new {uri = untitled}});
            Assert.Empty(client.Diagnostics(untitled));
        }

        [Fact]
        public void HoverShowsKindTypeAndComments()
        {
            var (client, root) = Start();
            // Position 3:10 is the a in 'local b = a + ...', and 3:16 falls inside 'twice'.
            var uri = Open(client, root, "a.yup", "local a = 1\n-- Doubles it.\nfunction twice(number n) return n * 2 end\nlocal b = a + twice(a)");
            client.Diagnostics(uri);

            var variable = (string) client.Request("textDocument/hover", Position(uri, 3, 10))["result"]["contents"];
            // The hover text starts with the symbol kind and then the type, separated by a blank
            // line.
            Assert.StartsWith("Kind: BoundVariableSymbol\n\nType: Number", variable);
            var function = (string) client.Request("textDocument/hover", Position(uri, 3, 16))["result"]["contents"];
            // The comment line above the function is shown, and its return type, Number, comes
            // from n * 2.
            Assert.Contains("Doubles it.", function);
            Assert.Contains("Returns: Number", function);
        }

        [Fact]
        public void CompletionListsScopeAndMembers()
        {
            var (client, root) = Start();
            var uri = Open(client, root, "a.yup",
                "local x = 'outer'\nfunction f(number x, number z)\n    local y = 2\n    \nend\nlocal t = {a = 1, b = 2}\nt.\nlocal p = 1\njsonObject.\nlocal q = 1\nlsHost.");
            client.Diagnostics(uri);

            var inner = client.Request("textDocument/completion", Position(uri, 3, 4))["result"]["items"];
            // Inside f, the number parameter x hides the outer string x.
            Assert.Equal("Number", (string) inner.Single(x => (string) x["label"] == "x")["detail"]);
            Assert.Contains(inner, x => (string) x["label"] == "y");

            // Members come in declaration order: the table's a and b, then jsonType's size and
            // grow from types.json.
            Assert.Equal(new[] {"a", "b"}, Labels(client.Request("textDocument/completion", Position(uri, 6, 2))));
            Assert.Equal(new[] {"size", "grow"}, Labels(client.Request("textDocument/completion", Position(uri, 8, 11))));
            // Labels are compared in lower case, since the host member is named Raise.
            Assert.Contains("raise", Labels(client.Request("textDocument/completion", Position(uri, 10, 7))).Select(x => x.ToLowerInvariant()));

            var function = inner.Single(x => (string) x["label"] == "f");
            // Resolving f fills in a snippet with one tab stop per parameter, $1 and then the
            // final $0; insertTextFormat 2 is the LSP Snippet format.
            var resolved = client.Request("completionItem/resolve", function)["result"];
            Assert.Equal("f($1, $0)", (string) resolved["insertText"]);
            Assert.Equal(2, (int) resolved["insertTextFormat"]);
        }

        [Fact]
        public void SignatureHelpNamesTheFunctionAndItsParameter()
        {
            var (client, root) = Start();
            var uri = Open(client, root, "a.yup", "print()");
            client.Diagnostics(uri);
            // Character 6 is between the parentheses of print().
            var signature = client.Request("textDocument/signatureHelp", Position(uri, 0, 6))["result"]["signatures"].Single();
            Assert.Equal("print", (string) signature["label"]);
            // print's one parameter is documented with its name and its type, which is Unknown.
            Assert.Equal("message (Unknown)", (string) signature["parameters"].Single()["documentation"]);
        }

        [Fact]
        public void ConfigurationAndWatchedFilesRelint()
        {
            var (client, root) = Start();
            // The module is written into the workspace root, and require finds it there.
            File.WriteAllText(Path.Combine(root, "m.yup"), "shared = 1");
            var uri = Open(client, root, "a.yup", "require('m')\nlocal s = shared + 1");
            Assert.Empty(client.Diagnostics(uri));
            File.WriteAllText(Path.Combine(root, "m.yup"), "other = 1");
            // Type 2 is Changed in LSP. Once m.yup no longer defines shared, the open a.yup is
            // checked again and reports 'shared'.
            client.Notify("workspace/didChangeWatchedFiles", new {changes = new[] {new {uri = new Uri(Path.Combine(root, "m.yup")).AbsoluteUri, type = 2}}});
            Assert.Contains(client.Diagnostics(uri), x => ((string) x["message"]).Contains("'shared'"));

            var typed = Open(client, root, "b.yup", "function f(jsonType o) return o.depth end");
            // o.depth is not a jsonType member yet, so there is one error; it goes away once
            // types.json renames size to depth and the change notice reloads the file.
            Assert.Single(client.Diagnostics(typed));
            var types = Path.Combine(root, ".upsilon", "types.json");
            File.WriteAllText(types, Types.Replace("\"size\"", "\"depth\""));
            client.Notify("workspace/didChangeWatchedFiles", new {changes = new[] {new {uri = new Uri(types).AbsoluteUri, type = 2}}});
            Assert.Empty(client.Diagnostics(typed));

            var broken = Open(client, root, "c.yup", "local a = 1 )\nlocal b = 2 )");
            Assert.Equal(2, client.Diagnostics(broken).Count);
            // maxNumberOfProblems set to 1 cuts the two errors of c.yup down to one.
            client.Notify("workspace/didChangeConfiguration",
                new {settings = new {upsilonLanguageServer = new {maxNumberOfProblems = 1, moduleDirectory = "."}}});
            Assert.Single(client.Diagnostics(broken));
        }

        [Fact]
        public void ClassMarkedOnlyCreateStaticIsAGlobal()
        {
            var (client, root) = Start();
            var uri = Open(client, root, "a.yup", "local h = Clock.hour + Clock.add(1, 2)");
            Assert.Empty(client.Diagnostics(uri));
            // Character 16 is right after 'Clock.'; both members are offered, compared in lower
            // case and sorted.
            Assert.Equal(new[] {"add", "hour"}, Labels(client.Request("textDocument/completion", Position(uri, 0, 16))).Select(x => x.ToLowerInvariant()).OrderBy(x => x));
        }

        [Fact]
        public void ReloadedTypesApplyToGlobals()
        {
            var (client, root) = Start();
            var types = Path.Combine(root, ".upsilon", "types.json");
            // Inserts depth before size. Once the file is reloaded, the static global jsonObject
            // gets the new member and lists it first.
            File.WriteAllText(types, Types.Replace("\"properties\": {", "\"properties\": { \"depth\": { \"type\": \"number\" },"));
            client.Notify("workspace/didChangeWatchedFiles", new {changes = new[] {new {uri = new Uri(types).AbsoluteUri, type = 2}}});
            var uri = Open(client, root, "a.yup", "local q = jsonObject.depth + 1");
            Assert.Empty(client.Diagnostics(uri));
            // Character 21 is right after 'jsonObject.'.
            Assert.Equal(new[] {"depth", "size", "grow"}, Labels(client.Request("textDocument/completion", Position(uri, 0, 21))));
        }

        [Fact]
        public void CancellingAnUnknownRequestIsIgnored()
        {
            var (client, root) = Start();
            var uri = Open(client, root, "a.yup", "local a = 1");
            client.Diagnostics(uri);
            // No request 999 is pending, so the cancel is dropped and the hover that follows
            // answers without an error.
            client.Notify("$/cancelRequest", new {id = 999});
            var hover = client.Request("textDocument/hover", Position(uri, 0, 6));
            Assert.Null(hover["error"]);
        }
    }
}

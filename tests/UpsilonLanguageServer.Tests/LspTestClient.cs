/*
 * Runs the language server in-process on two anonymous pipes and exchanges LSP messages with it as
 * an editor would. Outgoing messages get a Content-Length header and go to the server's input
 * pipe. A background loop reads framed messages from the server's output pipe and queues each
 * parsed object. Request and Diagnostics block on that queue through WaitFor until a matching
 * message arrives.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UpsilonLanguageServer;

namespace UpsilonLanguageServerTests
{
    /// <summary>
    /// Plays the editor: runs the server on a pair of pipes and talks LSP to it.
    /// </summary>
    public sealed class LspTestClient : IDisposable
    {
        private readonly AnonymousPipeServerStream _toServer = new AnonymousPipeServerStream(PipeDirection.Out);
        private readonly AnonymousPipeServerStream _fromServer = new AnonymousPipeServerStream(PipeDirection.In);
        /// <summary>
        /// Filled by ReadLoop and drained by WaitFor; messages a wait skips are removed and unseen
        /// by later waits.
        /// </summary>
        private readonly BlockingCollection<JObject> _received = new BlockingCollection<JObject>();
        private int _nextId;

        public LspTestClient()
        {
            // The server gets the client ends, so bytes written to _toServer become its input and
            // its output arrives on _fromServer.
            var serverInput = new AnonymousPipeClientStream(PipeDirection.In, _toServer.ClientSafePipeHandle);
            var serverOutput = new AnonymousPipeClientStream(PipeDirection.Out, _fromServer.ClientSafePipeHandle);
            Server = Task.Run(() => Program.RunAsync(serverInput, serverOutput));
            Task.Run(ReadLoop);
        }

        public Task Server { get; }

        public void Notify(string method, object parameters)
        {
            Write(new JObject {["jsonrpc"] = "2.0", ["method"] = method, ["params"] = JToken.FromObject(parameters)});
        }

        public JObject Request(string method, object parameters)
        {
            // Ids start at 1 and stay unique across threads; the reply is matched on this id.
            var id = Interlocked.Increment(ref _nextId);
            Write(new JObject
            {
                ["jsonrpc"] = "2.0", ["id"] = id, ["method"] = method,
                ["params"] = parameters == null ? null : JToken.FromObject(parameters)
            });
            return WaitFor(x => (int?) x["id"] == id);
        }

        /// <summary>
        /// The next published diagnostics of the document.
        /// </summary>
        public JArray Diagnostics(string uri)
        {
            var message = WaitFor(x => (string) x["method"] == "textDocument/publishDiagnostics" &&
                                       (string) x["params"]["uri"] == uri);
            return (JArray) message["params"]["diagnostics"];
        }

        public JObject WaitFor(Func<JObject, bool> predicate)
        {
            // Each take waits up to 20 seconds, so only 20 seconds without any message ends the
            // wait, however long non-matching messages keep arriving.
            while (_received.TryTake(out var message, TimeSpan.FromSeconds(20)))
            {
                if (predicate(message))
                    return message;
            }
            throw new TimeoutException("The server did not send the awaited message.");
        }

        private void Write(JObject message)
        {
            var content = Encoding.UTF8.GetBytes(message.ToString());
            // The length counts UTF-8 bytes, not characters: "é" adds 2.
            var header = Encoding.ASCII.GetBytes($"Content-Length: {content.Length}\r\n\r\n");
            _toServer.Write(header);
            _toServer.Write(content);
            _toServer.Flush();
        }

        private void ReadLoop()
        {
            var reader = new BinaryReader(_fromServer);
            // The loop ends only when the server's output closes and ReadByte throws
            // EndOfStreamException.
            try
            {
                while (true)
                {
                    var header = new StringBuilder();
                    while (!header.ToString().EndsWith("\r\n\r\n"))
                        header.Append((char) reader.ReadByte());
                    // For "Content-Length: 42\r\n\r\n" the text after the colon trims to "42".
                    var length = int.Parse(header.ToString().Split(':')[1].Trim());
                    _received.Add(JObject.Parse(Encoding.UTF8.GetString(reader.ReadBytes(length))));
                }
            }
            catch (EndOfStreamException)
            {
            }
        }

        public void Dispose()
        {
            // Closing this end ends the server's input stream.
            _toServer.Dispose();
        }
    }
}

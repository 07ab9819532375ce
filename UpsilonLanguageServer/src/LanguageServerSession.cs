/*
 * Holds the state that one editor connection shares across request handlers. That state is the
 * client proxy for notifications, the open documents keyed by URI, the current settings and a
 * cancellation source.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using LanguageServer.VsCode.Contracts.Client;

namespace UpsilonLanguageServer
{
    /// <summary>
    /// The state of one editor connection: its open documents and settings.
    /// </summary>
    public class LanguageServerSession
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public LanguageServerSession(ClientProxy client)
        {
            Client = client;
        }

        public ClientProxy Client { get; }
        public ConcurrentDictionary<Uri, SessionDocument> Documents { get; } = new ConcurrentDictionary<Uri, SessionDocument>();
        public SettingsRoot.LanguageServerSettings Settings { get; set; } = new SettingsRoot.LanguageServerSettings();
        public CancellationToken CancellationToken => _cancellation.Token;

        public void StopServer()
        {
            // Program hands this token to the host's run loop, which stops before reading another
            // message once the token is cancelled.
            _cancellation.Cancel();
        }
    }
}

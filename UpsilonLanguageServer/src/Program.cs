using System;
using System.IO;
using System.Threading.Tasks;
using JsonRpc.Standard.Server;
using LanguageServer.VsCode.Contracts.Client;

namespace UpsilonLanguageServer
{
    public static class Program
    {
        public static Task Main()
        {
            return RunAsync(Console.OpenStandardInput(), Console.OpenStandardOutput());
        }

        /// <summary>
        /// Serves the language server on a pair of streams until the client asks it to stop.
        /// </summary>
        public static Task RunAsync(Stream input, Stream output)
        {
            var host = new JsonRpcStreamHost(input, output);
            host.RegisterServices(typeof(Program).Assembly);
            var session = new LanguageServerSession(new ClientProxy(host));
            host.Features.Set(session);
            return host.RunAsync(session.CancellationToken);
        }
    }
}

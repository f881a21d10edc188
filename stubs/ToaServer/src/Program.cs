// Stand-in for the game's server: the console entry point (`dotnet run --project stubs/ToaServer`).
using System;
using System.Threading;

namespace ToaServer
{
    /// <summary>
    /// Starts the server with settings from the environment and arguments, and runs until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settings = ServerSettings.FromEnvironment(args);
            settings.Verbose = true;
            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            using (var server = new Server(settings))
            {
                server.Start();
                Console.WriteLine("ToaServer: {0} port {1}, tcp port {2}, photon relay port {3}. Ctrl+C stops.", server.HttpScheme, server.HttpPort, server.TcpPort, server.PhotonPort);
                if (server.CertificatePath != null)
                {
                    Console.WriteLine("ToaServer: certificate '{0}'.", server.CertificatePath);
                }
                stopped.Wait();
            }
            return 0;
        }
    }
}

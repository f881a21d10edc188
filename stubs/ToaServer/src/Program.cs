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
                Console.WriteLine("ToaServer: http port {0}, tcp port {1}. Ctrl+C stops.", server.HttpPort, server.TcpPort);
                stopped.Wait();
            }
            return 0;
        }
    }
}

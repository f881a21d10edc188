// Stand-in for the game's server: a listening socket on 127.0.0.1, one thread per connection.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace ToaServer
{
    /// <summary>
    /// Accepts connections on 127.0.0.1 and serves each on its own background thread (connections block on reads).
    /// </summary>
    internal abstract class Listener
    {
        private TcpListener listener;

        protected Listener(Server server)
        {
            Server = server;
        }

        protected Server Server { get; private set; }

        /// <summary>The bound port (the chosen one when started with 0).</summary>
        public int Port { get; private set; }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public void Stop()
        {
            listener.Stop();
        }

        protected abstract void Serve(TcpClient client);

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = GetType().Name }.Start();
            }
        }
    }
}

// Tests of connection recovery at start: a refused TCP connect can be retried, a dropped connection closes its socket,
// and a connect called off by a disconnect leaves the channel free for the next one.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using com.garrarel.snowstorm.communication.channel.tcp;
using Toa.Tests.Server;
using ToaServer;
using Xunit;

namespace Toa.Tests.Start
{
    [Collection("MainDriver")]
    public class ConnectionRetryTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ARefusedConnectCanBeRetriedAndADroppedConnectionClosesItsSocket()
        {
            var players = Path.Combine(Path.GetTempPath(), "toa-retry-" + Guid.NewGuid().ToString("N"));
            var server = new ToaServer.Server(new ServerSettings { HttpPort = 0, TcpPort = FreePort(), PlainHttp = true, PlayersPath = players });
            server.Start();
            var connection = new ClientChannel(1000);
            var channel = connection.Channel;
            try
            {
                Assert.Null(connection.Authenticate(server.HttpPort));

                // The game server is down: the connect is refused, and so is the retry (it is not refused by the client itself).
                server.Stop();
                Assert.IsAssignableFrom<SocketException>(connection.Connect());
                Assert.IsAssignableFrom<SocketException>(connection.Connect());

                // Back up: the next retry connects.
                server.Start();
                Assert.Null(connection.Connect());
                Assert.True(channel.Connected);

                // The server drops the connection: the client's socket is closed with it.
                server.Stop();
                var client = typeof(TcpChannel).GetField("tcpClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(channel);
                var socket = (TcpClient)client.GetType().GetField("_tcpClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(client);
                Assert.True(connection.Pump(() => !channel.Connected), "the dropped connection is still connected");
                Assert.Null(socket.Client);

                // A disconnect while connecting calls the attempt off; the next connect goes through.
                server.Start();
                bool called = false;
                channel.Connect(e => called = true);
                channel.Disconnect(() => { });
                Assert.True(connection.Pump(() => !channel.Connecting && !channel.Connected), "the called-off connect is still pending");
                Assert.Null(connection.Connect());
                Assert.False(called);
            }
            finally
            {
                server.Stop();
                channel.Dispose();
                if (Directory.Exists(players))
                {
                    Directory.Delete(players, true);
                }
            }
        }
    }
}

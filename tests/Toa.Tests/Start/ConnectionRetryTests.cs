// Tests of the start's connection mends: a refused TCP connect can be retried, and a dropped connection closes its socket.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel.tcp;
using com.garrarel.snowstorm.communication.channel.tcp.config;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.session;
using ToaServer;
using Xunit;

namespace Toa.Tests.Start
{
    [Collection("MainDriver")]
    public class ConnectionRetryTests
    {
        private static bool Pump(CommunicationDriverBase driver, Func<bool> until)
        {
            var clock = Stopwatch.StartNew();
            while (!until() && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                driver.Update();
                Thread.Sleep(5);
            }
            return until();
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Connects and pumps until the callback; its exception (null on success).</summary>
        private static Exception Connect(CommunicationDriverBase driver, TcpChannel channel)
        {
            bool done = false;
            Exception error = null;
            channel.Connect(e =>
            {
                error = e;
                done = true;
            });
            Assert.True(Pump(driver, () => done), "no connect answer");
            return error;
        }

        [Fact]
        public void ARefusedConnectCanBeRetriedAndADroppedConnectionClosesItsSocket()
        {
            var players = Path.Combine(Path.GetTempPath(), "toa-retry-" + Guid.NewGuid().ToString("N"));
            var server = new ToaServer.Server(new ServerSettings { HttpPort = 0, TcpPort = FreePort(), PlainHttp = true, PlayersPath = players });
            server.Start();
            var driver = new UpdateLoopCommunicationDriver(new UpdateLoopDriverConfiguration.Builder { MaximumUpdateLoopTime = TimeSpan.FromMilliseconds(50) }.Build());
            var channel = new TcpChannel(driver, new Application("toa", "0.1"), new AMFCodec(),
                new TcpChannelConfiguration.Builder { ConnectionPollRate = 15, WriteTimeout = 500, HeartbeatDelay = 1000, HeartbeatTimeout = 1000 }.Build(), false);
            com.garrarel.snowstorm.communication.Communication.MainDriver = driver;
            com.garrarel.snowstorm.communication.Communication.MainChannel = channel;
            try
            {
                bool authenticated = false;
                channel.Authenticate(new SessionAuthenticator("127.0.0.1", server.HttpPort), (status, e, response) => authenticated = e == null, true);
                Assert.True(Pump(driver, () => authenticated), "no handshake");

                // The game server is down: the connect is refused, and so is the retry (it is not refused by the client itself).
                server.Stop();
                Assert.IsAssignableFrom<SocketException>(Connect(driver, channel));
                Assert.IsAssignableFrom<SocketException>(Connect(driver, channel));

                // Back up: the next retry connects.
                server.Start();
                Assert.Null(Connect(driver, channel));
                Assert.True(channel.Connected);

                // The server drops the connection: the client's socket is closed with it.
                server.Stop();
                var client = typeof(TcpChannel).GetField("tcpClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(channel);
                var socket = (TcpClient)client.GetType().GetField("_tcpClient", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(client);
                Assert.True(Pump(driver, () => !channel.Connected), "the dropped connection is still connected");
                Assert.Null(socket.Client);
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

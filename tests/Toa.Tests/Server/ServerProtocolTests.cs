// Tests of the game server's stand-in (stubs/ToaServer), driven by the real client classes.
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel.tcp;
using com.garrarel.snowstorm.communication.channel.tcp.config;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.session;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.core.module.versioning;
using com.garrarel.snowstorm.template.loaders;
using com.garrarel.snowstorm.versioning.loaders;
using ToaServer;
using Xunit;

namespace Toa.Tests.Server
{
    [Collection("MainDriver")]
    public class ServerProtocolTests
    {
        /// <summary>Fetches CDN files over HTTP, calling back at once.</summary>
        private class HttpJsonLoader : JSONLoader
        {
            private static readonly HttpClient Client = new HttpClient();

            public HttpJsonLoader() : base(null)
            {
            }

            public override void Load(string relativePath, Action<string> onLoaded)
            {
                string text;
                try
                {
                    text = Client.GetStringAsync(Resolve(relativePath)).GetAwaiter().GetResult();
                }
                catch (HttpRequestException)
                {
                    text = null;
                }
                onLoaded(text);
            }
        }

        /// <summary>Runs the driver's update loop until the condition holds or 10 s have passed.</summary>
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

        [Fact]
        public void ClientHandshakesConnectsKeepsHeartbeatAndLoadsCensusThroughGetVersion()
        {
            using var server = new ToaServer.Server(new ServerSettings { HttpPort = 0, TcpPort = 0, PlainHttp = true });
            server.Start();
            var driver = new UpdateLoopCommunicationDriver(new UpdateLoopDriverConfiguration.Builder { MaximumUpdateLoopTime = TimeSpan.FromMilliseconds(50) }.Build());
            var channel = new TcpChannel(driver, new Application("toa", "0.1"), new AMFCodec(),
                new TcpChannelConfiguration.Builder { ConnectionPollRate = 15, WriteTimeout = 500, HeartbeatDelay = 100, HeartbeatTimeout = 1000 }.Build(), false);
            com.garrarel.snowstorm.communication.Communication.MainDriver = driver;
            com.garrarel.snowstorm.communication.Communication.MainChannel = channel;
            try
            {
                Exception authError = null;
                bool authDone = false, connectDone = false;
                Exception connectError = null;
                bool? loaded = null;

                channel.Authenticate(new SessionAuthenticator("127.0.0.1", server.HttpPort), (status, e, response) =>
                {
                    authError = e;
                    authDone = true;
                }, true);
                Assert.True(Pump(driver, () => authDone), "no handshake answer");
                Assert.Null(authError);

                channel.Connect(e =>
                {
                    connectError = e;
                    connectDone = true;
                });
                Assert.True(Pump(driver, () => connectDone), "no TCP greeting answer");
                Assert.Null(connectError);
                Assert.True(Assert.Single(server.Sessions).Connected);

                // Several heartbeat periods pass; the server's answers keep the connection.
                var idle = Stopwatch.StartNew();
                Pump(driver, () => idle.ElapsedMilliseconds > 1500);
                Assert.True(channel.Connected, "heartbeat not answered");

                var versioning = ModuleManager.Instance.GetModule<VersioningModule>();
                versioning.SetLoaders(new TemplateLoader(5, false), new HttpJsonLoader());
                versioning.RequestVersionAndLoadCensusAndTemplates(ok => loaded = ok);
                Assert.True(Pump(driver, () => loaded != null), "GetVersion and census not done");
                Assert.True(loaded);
                Assert.Equal(1, versioning.CurrentLoadedVersion);
                Assert.Equal(server.CdnPath, versioning.CdnPath);
            }
            finally
            {
                channel.Disconnect(() => { });
                channel.Dispose();
            }
        }
    }
}

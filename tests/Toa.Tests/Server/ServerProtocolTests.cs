// Tests of the game server's stand-in (stubs/ToaServer), driven by the real client classes.
using System;
using System.Diagnostics;
using System.Net.Http;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.core.module.versioning;
using com.garrarel.snowstorm.template.loaders;
using com.garrarel.snowstorm.versioning.loaders;
using ToaServer;
using Xunit;

namespace Toa.Tests.Server
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so they take turns setting the
    /// shared Communication.MainDriver and MainChannel through ClientChannel.
    /// </summary>
    [Collection("MainDriver")]
    public class ServerProtocolTests
    {
        /// <summary>Fetches CDN files over HTTP, calling back at once.</summary>
        internal class HttpJsonLoader : JSONLoader
        {
            /// <summary>
            /// One static client serves every Load call.
            /// </summary>
            private static readonly HttpClient Client = new HttpClient();

            public HttpJsonLoader() : base(null)
            {
            }

            public override void Load(string relativePath, Action<string> onLoaded)
            {
                string text;
                try
                {
                    // Blocks on the GET, so onLoaded runs before Load returns and nothing waits
                    // for a later update.
                    text = Client.GetStringAsync(Resolve(relativePath)).GetAwaiter().GetResult();
                }
                catch (HttpRequestException)
                {
                    // A failed or non-success request reaches the callback as null text; any other
                    // exception propagates.
                    text = null;
                }
                onLoaded(text);
            }
        }

        [Fact]
        public void ClientHandshakesConnectsKeepsHeartbeatAndLoadsCensusThroughGetVersion()
        {
            // The server is told port 0 for both, and the test then reads the actual HttpPort back
            // from it.
            using var server = new ToaServer.Server(new ServerSettings { HttpPort = 0, TcpPort = 0, PlainHttp = true });
            server.Start();
            // A short heartbeat delay lets the idle pump below cover several heartbeats.
            var connection = new ClientChannel(100);
            var channel = connection.Channel;
            try
            {
                // Null means the callback has not fired yet; Pump waits for it to become true or
                // false.
                bool? loaded = null;

                Assert.Null(connection.Authenticate(server.HttpPort));
                Assert.Null(connection.Connect());
                Assert.True(Assert.Single(server.Sessions).Connected);

                // Several heartbeat periods pass; the server's answers keep the connection.
                var idle = Stopwatch.StartNew();
                // The condition only measures time, so the result is ignored; what matters is that
                // Update keeps running so heartbeats are sent and answered.
                connection.Pump(() => idle.ElapsedMilliseconds > 1500);
                Assert.True(channel.Connected, "heartbeat not answered");

                var versioning = ModuleManager.Instance.GetModule<VersioningModule>();
                versioning.SetLoaders(new TemplateLoader(5, false), new HttpJsonLoader());
                versioning.RequestVersionAndLoadCensusAndTemplates(ok => loaded = ok);
                Assert.True(connection.Pump(() => loaded != null), "GetVersion and census not done");
                Assert.True(loaded);
                Assert.Equal(1, versioning.CurrentLoadedVersion);
                Assert.Equal(server.CdnPath, versioning.CdnPath);
            }
            finally
            {
                // Runs even when an assert fails; the server itself is disposed by its using
                // declaration.
                channel.Dispose();
            }
        }
    }
}

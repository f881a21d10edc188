/*
 * Checks the session handshake: how a tilde-separated reply becomes a session token, game server
 * host and port, compression flag and server clock, and how a reply that cannot be used is
 * reported. The first two facts give strings straight to SessionAuthenticationResponse.Builder.
 * The theory runs SessionAuthenticator against a one-shot local HttpListener and checks the status
 * and exception type passed to its callback.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using com.garrarel.snowstorm.communication.application;
using com.garrarel.snowstorm.communication.channel.http.exception;
using com.garrarel.snowstorm.communication.channel.tcp;
using com.garrarel.snowstorm.communication.channel.tcp.config;
using com.garrarel.snowstorm.communication.codec;
using com.garrarel.snowstorm.communication.driver;
using com.garrarel.snowstorm.communication.driver.configuration;
using com.garrarel.snowstorm.communication.session;
using com.garrarel.snowstorm.communication.session.exception;
using Xunit;

namespace Toa.Tests.Communication
{
    public class SessionHandshakeTests
    {
        [Fact]
        public void GoodReplyGivesSessionServerAndClock()
        {
            var response = new SessionAuthenticationResponse.Builder().Build("abc~127.0.0.1~9000~1700000000000~TRUE");

            Assert.Equal("abc", response.Session.AccessToken);
            Assert.Equal("127.0.0.1", response.GameServerHost);
            Assert.Equal(9000, response.GameServerPort);
            Assert.True(response.UseCompression);
            // The fourth field is milliseconds since the Unix epoch: 1700000000000 ms is
            // 2023-11-14 22:13:20 UTC, and the assertion accepts a window around that instant
            // rather than exact equality.
            Assert.InRange(response.ServerTime.CurrentTime, new DateTime(2023, 11, 14, 22, 13, 19, DateTimeKind.Utc), new DateTime(2023, 11, 14, 22, 14, 0, DateTimeKind.Utc));
        }

        [Fact]
        public void WrongFieldCountRaisesHandshakeExceptionWithItsStatus()
        {
            // The reply has no tilde, so it is a single field; the expected code 503 is its
            // leading number.
            var e = Assert.Throws<HttpHandshakeException>(() => new SessionAuthenticationResponse.Builder().Build("503 Service Unavailable\r\n"));
            Assert.Equal(503, e.ErrorCode);
        }

        [Theory]
        [InlineData("text/html", "abc~127.0.0.1~9000~1700000000000~false", HttpStatusCode.NotFound, typeof(InvalidAuthenticationResponseContentTypeException))]
        [InlineData("application/x-tilde-separated-string", "503 Service Unavailable\r\n", HttpStatusCode.ServiceUnavailable, typeof(HttpHandshakeException))]
        [InlineData("application/x-tilde-separated-string", "maintenance", HttpStatusCode.NotFound, typeof(InvalidAuthenticationResponseFormatException))]
        public void AReplyTheHandshakeCannotUseReachesTheHandlerWithItsStatus(string contentType, string reply, HttpStatusCode expectedStatus, Type expectedError)
        {
            // Binding port 0 lets the OS choose a free port, which is read and released so that
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            // Serves exactly one request with the case's content type and body, leaving the
            // default 200 status, so every expected status in the cases comes from how the
            // authenticator judges the reply.
            listener.BeginGetContext(result =>
            {
                var context = listener.EndGetContext(result);
                context.Response.ContentType = contentType;
                var body = Encoding.UTF8.GetBytes(reply);
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }, null);

            var driver = new DirectCommunicationDriver(new UpdateLoopDriverConfiguration.Builder { MaximumUpdateLoopTime = TimeSpan.FromMilliseconds(5) }.Build());
            var channel = new TcpChannel(driver, new Application("toa", "0.1"), new AMFCodec(),
                new TcpChannelConfiguration.Builder { ConnectionPollRate = 15, WriteTimeout = 500, HeartbeatDelay = 10000, HeartbeatTimeout = 2000 }.Build(), false);
            // Starts at OK, which no case expects, so the assertion only passes if the callback
            // set it.
            HttpStatusCode status = HttpStatusCode.OK;
            Exception error = null;
            using var done = new ManualResetEventSlim();

            new SessionAuthenticator("127.0.0.1", port).Authenticate(channel, (code, exception, response) =>
            {
                status = code;
                error = exception;
                done.Set();
            });

            // Bounds the test at ten seconds if the callback never runs.
            Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(expectedStatus, status);
            Assert.IsType(expectedError, error);
        }
    }
}

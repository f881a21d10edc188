// Tests that the server stand-in serves https with its own certificate, trusted by the WWW stand-in through a setting.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using ToaServer;
using UnityEngine;
using Xunit;

namespace Toa.Tests.Server
{
    [Collection("MainDriver")]
    public class ServerTlsTests
    {
        /// <summary>POSTs the handshake as UnitySessionAuthenticator does, stepping the host loop until it ends (10 s at most).</summary>
        private static WWW Handshake(int port)
        {
            var headers = new Dictionary<string, string> { { "Pragma", "no-cache" }, { "Content-Type", "application/x-www-form-urlencoded" } };
            var www = new WWW("https://localhost:" + port + "/handshake", Encoding.UTF8.GetBytes("application=toa&version=0.1"), headers);
            var clock = Stopwatch.StartNew();
            while (!www.isDone && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                HostLoop.Step(1f / 30f);
                Thread.Sleep(5);
            }
            Assert.True(www.isDone, "no handshake answer");
            return www;
        }

        [Fact]
        public void HandshakeOverHttpsSucceedsWhenTheServerCertificateIsTrustedAndFailsOtherwise()
        {
            var folder = Path.Combine(Path.GetTempPath(), "toa-tls-" + Guid.NewGuid().ToString("N"));
            var pem = Path.Combine(folder, "localhost.pem");
            var trusted = WWW.TrustedCertificatePath;
            try
            {
                using var server = new ToaServer.Server(new ServerSettings { HttpPort = 0, TcpPort = 0, CertificatePath = pem });
                server.Start();
                Assert.Equal("https", server.HttpScheme);
                Assert.Equal(pem, server.CertificatePath);

                WWW.TrustedCertificatePath = server.CertificatePath;
                var www = Handshake(server.HttpPort);
                Assert.Null(www.error);
                Assert.Equal(5, www.text.Split('~').Length);

                WWW.TrustedCertificatePath = null;
                www = Handshake(server.HttpPort);
                Assert.NotNull(www.error);
                Assert.Contains("certificate", www.error, StringComparison.OrdinalIgnoreCase);

                // A second start reuses the certificate left on disk.
                using var again = new ToaServer.Server(new ServerSettings { HttpPort = 0, TcpPort = 0, CertificatePath = pem });
                again.Start();
                Assert.Equal(server.Certificate.Thumbprint, again.Certificate.Thumbprint);
            }
            finally
            {
                WWW.TrustedCertificatePath = trusted;
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}

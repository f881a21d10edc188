// Stand-in for the game's server: its HTTP side (routing, session handshake, CDN files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace ToaServer
{
    /// <summary>
    /// A small HTTP/1.1 server, one request per connection (Connection: close). Each connection is a plain
    /// stream, wrapped in an SslStream when the server has a certificate, so the same code serves http or https.
    /// </summary>
    internal class HttpFront : Listener
    {
        public HttpFront(Server server) : base(server)
        {
        }

        protected override void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (Server.Certificate != null)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(Server.Certificate);
                        stream = ssl;
                    }
                    using (stream)
                    {
                        var head = ReadHead(stream);
                        if (head == null)
                        {
                            return;
                        }
                        var lines = head.Split("\r\n");
                        var requestLine = lines[0].Split(' ');
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 1; i < lines.Length; i++)
                        {
                            int colon = lines[i].IndexOf(':');
                            if (colon > 0)
                            {
                                headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
                            }
                        }
                        string length;
                        var body = new byte[headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
                        stream.ReadExactly(body, 0, body.Length);
                        var reply = Handle(requestLine[0], Uri.UnescapeDataString(requestLine[1].Split('?')[0]), Encoding.UTF8.GetString(body));
                        Server.Log("HTTP {0} {1} -> {2}", requestLine[0], requestLine[1], reply.Status);
                        var responseHead = string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
                            reply.Status, reply.Status == 200 ? "OK" : reply.Status == 404 ? "Not Found" : "Error", reply.ContentType, reply.Body.Length);
                        var headBytes = Encoding.ASCII.GetBytes(responseHead);
                        stream.Write(headBytes, 0, headBytes.Length);
                        stream.Write(reply.Body, 0, reply.Body.Length);
                        stream.Flush();
                    }
                }
                catch (Exception e)
                {
                    Server.Log("HTTP connection failed: {0}", e.Message);
                }
            }
        }

        /// <summary>Reads up to the empty line ending the headers (or the TCP greeting); null when the peer closed first.</summary>
        internal static string ReadHead(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 16384)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                bytes.Add((byte)b);
                int n = bytes.Count;
                if (n >= 4 && bytes[n - 4] == '\r' && bytes[n - 3] == '\n' && bytes[n - 2] == '\r' && bytes[n - 1] == '\n')
                {
                    return Encoding.ASCII.GetString(bytes.ToArray(), 0, n - 4);
                }
            }
            throw new IOException("Request head too long.");
        }

        private struct Reply
        {
            public int Status;
            public string ContentType;
            public byte[] Body;

            public static Reply Text(int status, string contentType, string text)
            {
                return new Reply { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
            }
        }

        private Reply Handle(string method, string path, string body)
        {
            var segments = path.Trim('/').Split('/');
            if (method == "POST" && path == "/handshake")
            {
                return Handshake(body);
            }
            if (method == "GET" && segments[0] == "cdn")
            {
                return CdnFile(path.Substring("/cdn/".Length));
            }
            if (method == "GET" && segments.Length == 2)
            {
                // The routing path is /<platform>/<client version>.
                var settings = Server.Settings;
                bool outdated = new Version(segments[1]) < new Version(settings.MinimumClientVersion ?? Server.Data.MinimumClientVersion);
                return Reply.Text(200, "application/json", string.Format(
                    "{{\"isOutdated\":\"{0}\",\"isOnMaintenance\":\"{1}\",\"gameServerUrl\":\"{2}\",\"port\":\"{3}\"}}",
                    outdated ? "true" : "false", settings.IsOnMaintenance ? "true" : "false", settings.GameServerHost, Port));
            }
            return Reply.Text(404, "text/plain", "Not found");
        }

        /// <summary>Body `[token=..&amp;]application=toa&amp;version=0.1`; a known token keeps its session.</summary>
        private Reply Handshake(string body)
        {
            string token = null;
            foreach (var pair in body.Split('&'))
            {
                if (pair.StartsWith("token="))
                {
                    token = Uri.UnescapeDataString(pair.Substring("token=".Length));
                }
            }
            var session = Server.OpenSession(token);
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return Reply.Text(200, "application/x-tilde-separated-string",
                string.Format("{0}~127.0.0.1~{1}~{2}~false", session.Token, Server.TcpPort, now));
        }

        private Reply CdnFile(string relativePath)
        {
            var root = Path.GetFullPath(Path.Combine(Server.Settings.DataPath, "cdn")) + Path.DirectorySeparatorChar;
            var file = Path.GetFullPath(Path.Combine(root, relativePath));
            if (!file.StartsWith(root, StringComparison.Ordinal) || !File.Exists(file))
            {
                return Reply.Text(404, "text/plain", "Not found");
            }
            var type = file.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? "application/json" : "application/octet-stream";
            return new Reply { Status = 200, ContentType = type, Body = File.ReadAllBytes(file) };
        }
    }
}

// Stand-in for the game's server: its TCP side (text greeting, frames, heartbeats, RPC).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.frame.decoder.tcp;
using com.garrarel.snowstorm.communication.messaging.driver;
using com.garrarel.snowstorm.communication.messaging.exceptions;
using Snowstorm.Serialization.Amf;

namespace ToaServer
{
    /// <summary>
    /// Accepts game connections: reads the greeting (`Token: ..` and other lines, then an empty line), answers
    /// `200 OK` for a known token or `401 Unauthorized`, then reads frames until the client leaves.
    /// </summary>
    internal class TcpFront : Listener
    {
        public TcpFront(Server server) : base(server)
        {
        }

        protected override void Serve(TcpClient client)
        {
            Session session = null;
            try
            {
                client.NoDelay = true;
                var stream = client.GetStream();
                var greeting = HttpFront.ReadHead(stream);
                string token = null;
                foreach (var line in (greeting ?? string.Empty).Split("\r\n"))
                {
                    if (line.StartsWith("Token:", StringComparison.OrdinalIgnoreCase))
                    {
                        token = line.Substring("Token:".Length).Trim();
                    }
                }
                session = token == null ? null : Server.FindSession(token);
                if (session == null)
                {
                    Server.Log("TCP greeting with unknown token '{0}': 401", token);
                    var refused = Encoding.ASCII.GetBytes("401 Unauthorized\r\n\r\n");
                    stream.Write(refused, 0, refused.Length);
                    client.Close();
                    return;
                }
                Server.Log("TCP session {0} connected", token);
                session.Attach(client, stream);
                ReadFrames(session, stream);
            }
            catch (Exception e)
            {
                Server.Log("TCP connection ended: {0}", e.Message);
            }
            finally
            {
                if (session != null)
                {
                    session.Detach(client);
                }
                client.Close();
            }
        }

        private void ReadFrames(Session session, Stream stream)
        {
            var decoder = new TcpFrameDecoder();
            var lengthBytes = new byte[4];
            while (true)
            {
                stream.ReadExactly(lengthBytes, 0, 4);
                int length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(lengthBytes, 0));
                if (length <= 4)
                {
                    continue;
                }
                var payload = new byte[length - 4];
                stream.ReadExactly(payload, 0, payload.Length);
                var frame = decoder.Decode(payload);
                if (frame.MessageType == EMessageTypes.DriverMessage)
                {
                    if (frame.MessageContent.Length > 0 && frame.MessageContent[0] == (byte)DriverMessageTypes.Heartbeat)
                    {
                        session.Send(EMessageTypes.DriverMessage, frame.SequenceId, new[] { (byte)DriverMessageTypes.Heartbeat });
                    }
                    continue;
                }
                object reply;
                try
                {
                    reply = Server.Invoke(session, AmfUtils.Deserialize(frame.MessageContent));
                }
                catch (Exception e)
                {
                    reply = new ServerException { name = "BadRequest", message = e.Message };
                }
                session.Send(EMessageTypes.ApplicationMessage, frame.SequenceId, AmfUtils.Serialize(reply));
            }
        }
    }
}

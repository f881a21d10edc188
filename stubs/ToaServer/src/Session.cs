// Stand-in for the game's server: one player's session and its TCP connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.messaging.driver;
using com.garrarel.snowstorm.rpc.messaging.rpc;
using Snowstorm.Serialization.Amf;

namespace ToaServer
{
    /// <summary>
    /// A session made by the HTTP handshake, keyed by its token. It outlives its TCP connections: a client that
    /// reconnects with the same token gets the same session (a new connection replaces the old one).
    /// </summary>
    public class Session
    {
        /// <summary>Sequence id of messages that answer no request (notifications, drops).</summary>
        public const int NoSequenceId = -1;

        private readonly object writeLock = new object();
        private TcpClient client;
        private Stream stream;

        internal Session(Server server, string token)
        {
            Server = server;
            Token = token;
        }

        public Server Server { get; private set; }

        public string Token { get; private set; }

        /// <summary>Free slot for the procedures' own per-player state.</summary>
        public readonly Dictionary<string, object> State = new Dictionary<string, object>();

        public bool Connected
        {
            get { lock (writeLock) { return client != null; } }
        }

        /// <summary>Pushes RemoteProcedureNotification{procedureName, parameters}; false when not connected.</summary>
        public bool Notify(string procedureName, params object[] parameters)
        {
            var notification = new RemoteProcedureNotification { procedureName = procedureName, parameters = new List<object>(parameters) };
            return Send(EMessageTypes.ApplicationMessage, NoSequenceId, AmfUtils.Serialize(notification));
        }

        /// <summary>Sends the driver drop [0x00][cause] (0 SessionExpired, 1 Idle, 2 Close, 3 DuplicateAuthentication), then closes.</summary>
        public void Drop(byte cause)
        {
            Send(EMessageTypes.DriverMessage, NoSequenceId, new byte[] { (byte)DriverMessageTypes.ConnectionDrop, cause });
            lock (writeLock)
            {
                Close();
            }
        }

        /// <summary>Writes one frame: [length: int32 BE, counting itself][type][sequence id: int32 BE][content].</summary>
        public bool Send(EMessageTypes type, int sequenceId, byte[] content)
        {
            var frame = new byte[9 + content.Length];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), IPAddress.HostToNetworkOrder(frame.Length));
            frame[4] = (byte)type;
            BitConverter.TryWriteBytes(new Span<byte>(frame, 5, 4), IPAddress.HostToNetworkOrder(sequenceId));
            Buffer.BlockCopy(content, 0, frame, 9, content.Length);
            lock (writeLock)
            {
                if (stream == null)
                {
                    return false;
                }
                try
                {
                    stream.Write(frame, 0, frame.Length);
                    return true;
                }
                catch (IOException)
                {
                    Close();
                    return false;
                }
            }
        }

        /// <summary>Takes the connection after a good greeting and answers it, before any other frame goes out.</summary>
        internal void Attach(TcpClient newClient, Stream newStream)
        {
            lock (writeLock)
            {
                Close();
                client = newClient;
                stream = newStream;
                var ok = Encoding.ASCII.GetBytes("200 OK\r\n\r\n");
                stream.Write(ok, 0, ok.Length);
            }
        }

        /// <summary>Forgets the connection if it is still this one.</summary>
        internal void Detach(TcpClient oldClient)
        {
            lock (writeLock)
            {
                if (client == oldClient)
                {
                    Close();
                }
            }
        }

        internal void Disconnect()
        {
            lock (writeLock)
            {
                Close();
            }
        }

        private void Close()
        {
            if (client != null)
            {
                client.Close();
            }
            client = null;
            stream = null;
        }
    }
}

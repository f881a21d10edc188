/*
 * Checks the communication layer without a socket: an AMF round trip of a registered request type,
 * a TCP frame written by the encoder and split back out by the message reader and decoder, and the
 * handshake reader's handling of line endings and refused status codes. Each test builds its bytes
 * in a MemoryStream and hands that stream to the reader under test. The AMF test registers the
 * test assembly with the type registry before serializing.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using allalor.common.typeregistry;
using com.garrarel.snowstorm.communication.channel.tcp.readers;
using com.garrarel.snowstorm.communication.channel.tcp.readers.exceptions;
using com.garrarel.snowstorm.communication.channel.tcp.exception;
using com.garrarel.snowstorm.communication.frame;
using com.garrarel.snowstorm.communication.frame.decoder.tcp;
using com.garrarel.snowstorm.communication.frame.encoder.tcp;
using com.garrarel.snowstorm.communication.messaging.amf;
using com.garrarel.snowstorm.communication.processable;
using Snowstorm.Serialization.Amf;
using Xunit;

namespace Toa.Tests.Communication
{
    /// <summary>
    /// Holds both a list of its own type and a string-to-int dictionary, so one round trip covers
    /// nested objects and a map.
    /// </summary>
    public class Payload : AbstractRequest
    {
        public string name;
        public int level;
        public List<Payload> children;
        public Dictionary<string, int> counts;
    }

    public class WireTests
    {
        [Fact]
        public void AmfRoundTripKeepsRegisteredClassWithNestedListAndDictionary()
        {
            TypeRegistry.RegisterAssembly(typeof(Payload).Assembly);
            var sent = new Payload
            {
                name = "root", level = 3,
                children = new List<Payload> { new Payload { name = "leaf", level = 1 } },
                counts = new Dictionary<string, int> { { "gold", 25 }, { "gems", 2 } }
            };

            // The as-cast gives null if a different type comes back, which Assert.NotNull then
            // reports.
            var received = AmfUtils.Deserialize(AmfUtils.Serialize(sent)) as Payload;

            Assert.NotNull(received);
            Assert.Equal("root", received.name);
            Assert.Equal(3, received.level);
            Assert.Equal("leaf", Assert.Single(received.children).name);
            Assert.Equal(25, received.counts["gold"]);
            Assert.Equal(2, received.counts["gems"]);
        }

        [Fact]
        public void EncodedFrameIsReadBackByMessageReaderAndDecoder()
        {
            var content = new byte[] { 9, 8, 7 };
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                // leaveOpen is true so disposing the writer keeps the stream readable; the frame
                // carries sequence id 42, type DriverMessage and the three content bytes.
                new TcpFrameEncoder().EncodeFrame(writer, new ProcessableOutboundMessage(42, new Payload(), EMessageTypes.DriverMessage), content);
            }
            // Two frames in one read, as a packet may carry.
            var bytes = stream.ToArray();
            var twice = new MemoryStream();
            twice.Write(bytes, 0, bytes.Length);
            twice.Write(bytes, 0, bytes.Length);
            // Rewinds so the reader starts at the first frame's first byte.
            twice.Position = 0;

            var reader = new TCPMessageReader();
            reader.ReadFromStream(twice);

            // Both frames come out of one read; only the first is decoded below.
            Assert.Equal(2, reader.ParsedMessages.Count);
            var frame = new TcpFrameDecoder().Decode(reader.ParsedMessages.Dequeue());
            Assert.Equal(EMessageTypes.DriverMessage, frame.MessageType);
            Assert.Equal(42, frame.SequenceId);
            Assert.Equal(content, frame.MessageContent);
        }

        [Fact]
        public void HandshakeReaderAcceptsCrLfReplyAndRefusesBareLf()
        {
            var good = new MemoryStream(Encoding.UTF8.GetBytes("200 OK\r\n\r\n"));
            Assert.True(new TCPHandshakeReader().ReadFromStream(good));

            var bareLf = new MemoryStream(Encoding.UTF8.GetBytes("200 OK\n\n"));
            Assert.Throws<TCPHandshakeReaderException>(() => new TCPHandshakeReader().ReadFromStream(bareLf));

            var refused = new MemoryStream(Encoding.UTF8.GetBytes("401 Unauthorized\r\n\r\n"));
            // The status code from the reply line comes back as ErrorCode.
            var e = Assert.Throws<TCPHandshakeException>(() => new TCPHandshakeReader().ReadFromStream(refused));
            Assert.Equal(401, e.ErrorCode);
        }
    }
}

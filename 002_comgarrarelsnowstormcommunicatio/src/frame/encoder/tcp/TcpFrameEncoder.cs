/*
 * Writes the length, type and sequence id of an outbound message, then its already encoded
 * content, to a BinaryWriter.
 */
using System.IO;
using System.Net;
using com.garrarel.snowstorm.communication.processable;

namespace com.garrarel.snowstorm.communication.frame.encoder.tcp
{
    /// <summary>
    /// Writes a whole frame: [length: int32 big-endian, counting itself][type][sequence id: int32 big-endian][content].
    /// </summary>
    public class TcpFrameEncoder
    {
        public const int LENGTH_SIZE = 4;

        public void EncodeFrame(BinaryWriter writer, ProcessableOutboundMessage message, byte[] content)
        {
            int contentLength = content == null ? 0 : content.Length;
            // The length counts its own 4 bytes as well as the header. For example, 10 content
            // bytes give 4 + 5 + 10 = 19, and null content gives 9. HostToNetworkOrder makes the
            // little-endian BinaryWriter emit big-endian bytes on a little-endian host.
            writer.Write(IPAddress.HostToNetworkOrder(LENGTH_SIZE + AbstractFrameHeader.HEADER_SIZE + contentLength));
            writer.Write((byte)message.MessageType);
            writer.Write(IPAddress.HostToNetworkOrder(message.SequenceId));
            if(contentLength > 0)
            {
                writer.Write(content);
            }
        }
    }
}

/*
 * Turns one length-stripped frame into its type, sequence id and content.
 */
using System;
using System.IO;
using System.Net;

namespace com.garrarel.snowstorm.communication.frame.decoder.tcp
{
    /// <summary>
    /// Reads a frame whose length the message reader has already taken off: [type][sequence id: int32 big-endian][content].
    /// </summary>
    public class TcpFrameDecoder
    {
        public struct Frame
        {
            public EMessageTypes MessageType;
            public int SequenceId;
            public byte[] MessageContent;
        }

        public Frame Decode(byte[] data)
        {
            // A frame of exactly 5 bytes is valid and yields an empty content array.
            if(data == null || data.Length < AbstractFrameHeader.HEADER_SIZE)
            {
                throw new InvalidDataException("Frame shorter than its header.");
            }

            // Example: 12 bytes of data give 7 bytes of content, copied from offset 5.
            var content = new byte[data.Length - AbstractFrameHeader.HEADER_SIZE];
            Buffer.BlockCopy(data, AbstractFrameHeader.HEADER_SIZE, content, 0, content.Length);
            // Bytes 1 to 4 are read in host order by BitConverter and then swapped from
            // big-endian. For example, 00 00 00 07 gives 7.
            return new Frame
            {
                MessageType = (EMessageTypes)data[0],
                SequenceId = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, 1)),
                MessageContent = content
            };
        }
    }
}

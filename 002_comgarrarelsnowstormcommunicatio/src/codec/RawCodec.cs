/*
 * Handles raw byte payloads: outbound requests are sent as their data bytes only, compressed
 * through the base class, while inbound payloads are decompressed and must start with a one-byte
 * message kind. That byte selects whether the rest becomes a RawResponse, RawNotification or
 * RawException.
 */
using System;
using System.IO;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.contenttype;
using com.garrarel.snowstorm.communication.messaging.raw;
using com.garrarel.snowstorm.communication.processable;

namespace com.garrarel.snowstorm.communication.codec
{
    /// <summary>
    /// This class describes a RAW codec. It can either be instantiated or extended.
    /// </summary>
    public class RawCodec : AbstractCodec
    {
        #region State

        /// <summary>
        /// The list of possible messageTypes during the RAW communications.
        /// </summary>
        public enum RawMessageType : byte
        {
            /// <summary>
            /// These byte values are the wire format of the leading byte in inbound raw messages,
            /// so renumbering them changes how received data is read.
            /// </summary>
            RESPONSE = 0,
            NOTIFICATION = 1,
            EXCEPTION = 2
        }

        #endregion

        #region Methods

        /// <inheritdoc cref="AbstractCodec" />
        public RawCodec() : base(EContentType.Raw) {}

        /// <inheritdoc cref="AbstractCodec" />
        public override byte[] Serialize(ProcessableOutboundMessage message, AbstractChannel channel)
        {
            // No type byte is written for outbound data, unlike what Deserialize expects of
            // inbound data.
            return TryCompress(((RawRequest)message.Request).data);
        }

        /// <inheritdoc cref="AbstractCodec" />
        public override object Deserialize(byte[] messageContent, AbstractChannel channel)
        {
            using(var stream = new MemoryStream(TryDecompress(messageContent)))
            using(var reader = new BinaryReader(stream))
            {
                var messageType = (RawMessageType)reader.ReadByte();

                // The remainder after the type byte is the payload; e.g. decompressed bytes {1, 7,
                // 8} give a RawNotification holding {7, 8}, and {0} alone gives a RawResponse with
                // an empty array.
                int dataLength = System.Convert.ToInt32(stream.Length - stream.Position);
                var data = reader.ReadBytes(dataLength);

                switch(messageType)
                {
                    case RawMessageType.RESPONSE:
                        return new RawResponse(data);
                    case RawMessageType.NOTIFICATION:
                        return new RawNotification(data);
                    case RawMessageType.EXCEPTION:
                        return new RawException(data);
                    default:
                        // Any leading byte other than 0, 1 or 2 ends here with an
                        // ArgumentException.
                        throw new ArgumentException(
                            string.Format("Invalid messageType '{0}'. Expected one of those values '{1}'.",
                                messageType, Enum.GetValues(typeof(RawMessageType))));
                }
            }
        }

        #endregion
    }
}

/*
 * Encodes driver control messages as one type byte followed by optional extra bytes, without the
 * compression step the AMF and raw codecs use. A round trip keeps the type and the extra bytes,
 * except that empty extra content comes back as null.
 */
using System.IO;
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.contenttype;
using com.garrarel.snowstorm.communication.messaging.driver;
using com.garrarel.snowstorm.communication.processable;

namespace com.garrarel.snowstorm.communication.codec
{
    /// <summary>
    /// This class (de)serializes driver messages.
    /// </summary>
    public class DriverCodec : AbstractCodec
    {
        #region Methods

        /// <inheritdoc cref="AbstractCodec" />
        public DriverCodec() : base(EContentType.Driver) {}

        /// <inheritdoc cref="AbstractCodec" />
        public override byte[] Serialize(ProcessableOutboundMessage message, AbstractChannel channel)
        {
            using(var stream = new MemoryStream())
            {
                var request = (DriverMessage)message.Request;
                // The type goes in as a single byte; e.g. a type with value 3 and extra content
                // {10, 20} yields {3, 10, 20}.
                stream.WriteByte((byte)request.Type);
                if (request.ExtraContent != null && request.ExtraContent.Length > 0)
                {
                    stream.Write(request.ExtraContent, 0, request.ExtraContent.Length);
                }
                return stream.ToArray();
            }
        }

        /// <inheritdoc cref="AbstractCodec" />
        public override object Deserialize(byte[] messageContent, AbstractChannel channel)
        {
            using(var stream = new MemoryStream(messageContent))
            using(var reader = new BinaryReader(stream))
            {
                // An empty array has no type byte, so ReadByte throws EndOfStreamException; the
                // byte is cast to the enum without a range check.
                var type = (DriverMessageTypes)reader.ReadByte();
                byte[] extraContent = null;

                // Everything after the first byte is extra content; a one-byte message leaves it
                // null rather than an empty array.
                long extraContentSize = (stream.Length - stream.Position);
                if (extraContentSize > 0)
                {
                    extraContent = reader.ReadBytes(System.Convert.ToInt32(extraContentSize));
                }
                return new DriverMessage(type, extraContent);
            }
        }

        #endregion
    }
}

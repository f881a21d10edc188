/*
 * Converts outbound requests to AMF bytes and inbound bytes back to objects, sending both through
 * the base class's compression helpers.
 */
using com.garrarel.snowstorm.communication.channel;
using com.garrarel.snowstorm.communication.contenttype;
using com.garrarel.snowstorm.communication.processable;
using Snowstorm.Serialization.Amf;

namespace com.garrarel.snowstorm.communication.codec
{
    /// <summary>
    /// This class represents an AMF0 object (de)serializer.
    /// </summary>
    public class AMFCodec : AbstractCodec
    {
        #region Methods

        /// <inheritdoc cref="AbstractCodec" />
        public AMFCodec() : base(EContentType.AMF) { }

        /// <inheritdoc cref="AbstractCodec" />
        public override byte[] Serialize(ProcessableOutboundMessage message, AbstractChannel channel)
        {
            // Encoding comes before compression here, and decompression comes before decoding in
            // Deserialize; the two orders must stay mirror images.
            return TryCompress(AmfUtils.Serialize(message.Request));
        }

        /// <inheritdoc cref="AbstractCodec" />
        public override object Deserialize(byte[] messageContent, AbstractChannel channel)
        {
            return AmfUtils.Deserialize(TryDecompress(messageContent));
        }

        #endregion
    }
}

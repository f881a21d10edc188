using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.communication.messaging.raw
{
    /// <summary>
    /// Bytes sent as they are, with the raw codec.
    /// </summary>
    public class RawResponse : AbstractResponse
    {
        public readonly byte[] data;

        public RawResponse(byte[] data)
        {
            this.data = data;
        }
    }
}

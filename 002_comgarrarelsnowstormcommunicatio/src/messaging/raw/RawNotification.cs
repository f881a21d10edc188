using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.communication.messaging.raw
{
    /// <summary>
    /// Bytes sent as they are, with the raw codec.
    /// </summary>
    public class RawNotification : AbstractNotification
    {
        public readonly byte[] data;

        public RawNotification(byte[] data)
        {
            this.data = data;
        }
    }
}

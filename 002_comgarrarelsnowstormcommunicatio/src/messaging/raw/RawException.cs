using com.garrarel.snowstorm.communication.messaging.exceptions;

namespace com.garrarel.snowstorm.communication.messaging.raw
{
    /// <summary>
    /// A server error sent as bytes, with the raw codec.
    /// </summary>
    public class RawException : ServerException
    {
        public readonly byte[] data;

        public RawException(byte[] data)
        {
            this.data = data;
        }
    }
}

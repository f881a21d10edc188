namespace com.garrarel.snowstorm.communication.frame
{
    /// <summary>
    /// A frame after its length: [type: 1 byte][sequence id: int32 big-endian][content].
    /// </summary>
    public abstract class AbstractFrameHeader
    {
        /// <summary>The sequence id of a message that no task waits on.</summary>
        public const int NO_SEQUENCE_ID = -1;

        /// <summary>Bytes of the type and the sequence id.</summary>
        public const int HEADER_SIZE = 5;
    }
}

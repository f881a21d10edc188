/*
 * Byte-backed codes naming the ways a connection can be lost.
 */
namespace com.garrarel.snowstorm.communication.channel
{
    public enum EConnectionLossCause : byte
    {
        IOError = 0x00,
        HeartbeatTimeout = 0x01,
    }
}

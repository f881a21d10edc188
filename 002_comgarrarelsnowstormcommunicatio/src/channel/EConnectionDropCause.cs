/*
 * Byte-backed codes naming the reasons a connection can be dropped.
 */
namespace com.garrarel.snowstorm.communication.channel
{
    public enum EConnectionDropCause : byte
    {
        SessionExpired = 0x00,
        Idle = 0x01,
        Close = 0x02,
        DuplicateAuthentication = 0x03,
    }
}

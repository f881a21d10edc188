/*
 * Byte-backed codes for the kinds of driver-level messages.
 */
namespace com.garrarel.snowstorm.communication.messaging.driver
{
    public enum DriverMessageTypes : byte
    {
        ConnectionDrop = 0x00,
        GetQueuedMessages = 0x01,
        Heartbeat = 0x02,
    }
}

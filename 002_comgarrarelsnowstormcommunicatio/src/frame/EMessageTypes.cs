/*
 * Byte-backed codes that tell application messages apart from driver messages.
 */
namespace com.garrarel.snowstorm.communication.frame
{
    public enum EMessageTypes : byte
    {
        ApplicationMessage = 0x00,
        DriverMessage = 0x01
    }
}

using com.garrarel.snowstorm.communication.messaging.amf;

namespace com.garrarel.snowstorm.communication.messaging.driver
{
    /// <summary>
    /// A message between the driver and the server itself (heartbeats, drops): [type][extra content].
    /// </summary>
    public class DriverMessage : AbstractRequest
    {
        public readonly DriverMessageTypes Type;
        public readonly byte[] ExtraContent;

        public DriverMessage(DriverMessageTypes type, byte[] extraContent = null)
        {
            Type = type;
            ExtraContent = extraContent;
        }
    }
}

namespace toa
{
    /// <summary>
    /// A health change of one actor, applied by every peer.
    /// </summary>
    public class HealthPacket : Packet
    {
        public int TargetId;
        public EHealthPacket PacketType;
        public float Amount;

        public HealthPacket()
        {
        }

        public HealthPacket(int aTargetId, EHealthPacket aPacketType, float aAmount)
        {
            TargetId = aTargetId;
            PacketType = aPacketType;
            Amount = aAmount;
        }
    }
}

/*
 * Carries a spell played at a point, serialized to JSON by Packet, whose IncludeFields option is
 * what includes these public fields.
 */
namespace toa
{
    /// <summary>
    /// A spell played at a battleground position.
    /// </summary>
    public class SpellAtPacket : Packet
    {
        public string Id;
        public float X;
        public float Y;
        public float Z;
        public int CardLevel;
        public int PlayerSide;

        /// <summary>
        /// Packet.Deserialize builds the packet through this empty constructor before it fills the
        /// fields.
        /// </summary>
        public SpellAtPacket()
        {
        }

        public SpellAtPacket(string aId, float aX, float aY, float aZ, int aCardLevel, int aPlayerSide)
        {
            Id = aId;
            X = aX;
            Y = aY;
            Z = aZ;
            CardLevel = aCardLevel;
            PlayerSide = aPlayerSide;
        }
    }
}

/*
 * Carries a spell played on the actor named by ActorId, serialized to JSON through Packet's public
 * fields.
 */
namespace toa
{
    /// <summary>
    /// A spell played on an actor.
    /// </summary>
    public class SpellOnPacket : Packet
    {
        public string Id;
        public int ActorId;
        public int CardLevel;
        public int PlayerSide;

        /// <summary>
        /// Packet.Deserialize builds the packet through this empty constructor before it sets the
        /// fields.
        /// </summary>
        public SpellOnPacket()
        {
        }

        public SpellOnPacket(string aId, int aActorId, int aCardLevel, int aPlayerSide)
        {
            Id = aId;
            ActorId = aActorId;
            CardLevel = aCardLevel;
            PlayerSide = aPlayerSide;
        }
    }
}

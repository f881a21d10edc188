using System.Text.Json;

namespace toa
{
    /// <summary>
    /// Base of the battle commands sent to the other peer as a string (Photon RPC argument): the
    /// packet's public fields as JSON.
    /// </summary>
    public abstract class Packet
    {
        private static readonly JsonSerializerOptions sOptions = new JsonSerializerOptions { IncludeFields = true };

        public string Serialize()
        {
            return JsonSerializer.Serialize(this, GetType(), sOptions);
        }

        public static T Deserialize<T>(string aPacket) where T : Packet
        {
            return JsonSerializer.Deserialize<T>(aPacket, sOptions);
        }
    }
}

/*
 * Message carrying a server time as a long plus an energy TransportEntity.
 */
using com.garrarel.entitysystem.entity.messaging;

namespace com.garrarel.snowstorm.toa.module.authentication.messaging
{
    public class ServerTimeResponse
    {
        public long serverTime;
        public TransportEntity energy;
    }
}

/*
 * Message pairing a player TransportEntity with a list of further TransportEntity values sent
 * alongside it.
 */
using System.Collections.Generic;
using com.garrarel.entitysystem.entity.messaging;

namespace com.garrarel.snowstorm.toa.module.deck.messaging
{
    public class NewPlayerDeck
    {
        public TransportEntity player;
		public List<TransportEntity> otherEntitiesList;
    }
}

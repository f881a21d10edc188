/*
 * Message describing an opponent: a card list, a deck and a trainer as TransportEntity values,
 * plus name, rank and level.
 */
using System.Collections.Generic;
using com.garrarel.entitysystem.entity.messaging;

namespace com.garrarel.snowstorm.toa.module.deck.messaging
{
	public class OpponentData
	{
		public List<TransportEntity> cardList;
		public TransportEntity deck;
		public TransportEntity trainer;
		public string playerName;
		public int rank;
		public int level;
	}
}

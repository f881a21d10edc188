/*
 * Template describing a predefined deck by faction, trainer id, trainer level, deck name and a
 * list of IACard entries. ToString shows the list's type only.
 */
using System;
using System.Collections.Generic;

namespace com.garrarel.snowstorm.toa.module.deck.component.data
{
	[Serializable]
	public class IADeck : snowstorm.template.Template
	{
		public int faction;
		public string trainerId;
		public int trainerLevel;
		public List<IACard> cardList;
		public string deckName;

		public override string ToString ()
		{
			return "[IADeck faction=\"" + faction + "\", trainerId=\"" + trainerId +"\", trainerLevel=\"" + trainerLevel +"\", cardList=\"" + cardList +"\", deckName=\"" + deckName +"\"]";
		}
	}
}

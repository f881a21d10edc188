/*
 * Template holding deck rules: string ids of default decks, a maximum number of decks, a card
 * count per deck and DeckUnlock entries.
 */
using com.garrarel.snowstorm.toa.module.deck.component.data;
using System;
using System.Collections.Generic;

namespace com.garrarel.snowstorm.toa.module.deck.configuration
{
	[Serializable]
	public class DeckConfiguration : snowstorm.template.Template
	{
		public List<string> defaultDeckList;
		public int maximumNumberOfDeck;
		public int numberOfCardsInDeck;
		/// <summary>
		/// Entries keep the order of the template data, and nothing here sorts them by deckIndex.
		/// </summary>
		public List<DeckUnlock> deckUnlockList;

		public override string ToString ()
		{
			return "[DeckConfiguration defaultDeckList=\"" + defaultDeckList + "\", maximumNumberOfDeck=\"" + maximumNumberOfDeck +"\", numberOfCardsInDeck=\"" + numberOfCardsInDeck +"\", deckUnlockList=\"" + deckUnlockList +"\"]";
		}
	}
}

/*
 * Template pairing a deck slot index with an unlock level. DeckConfiguration holds a list of
 * these.
 */
using System;
using com.garrarel.snowstorm.template;

namespace com.garrarel.snowstorm.toa.module.deck.component.data
{
	[Serializable]
	public class DeckUnlock : Template
	{
		public int deckIndex;
		public int unlockLevel;

		public override string ToString ()
		{
			return "[DeckUnlock deckIndex=\"" + deckIndex + "\", unlockLevel=\"" + unlockLevel +"\"]";
		}
	}
}

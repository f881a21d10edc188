/*
 * Template naming a card by string id together with a level. IADeck holds a list of these.
 */
using System;

namespace com.garrarel.snowstorm.toa.module.deck.component.data
{
	[Serializable]
	public class IACard : snowstorm.template.Template
	{
		public int level;
		public string cardId;

		public override string ToString ()
		{
			return "[IACard level=\"" + level + "\", cardId=\"" + cardId +"\"]";
		}
	}
}

namespace com.garrarel.snowstorm.toa.module.pvp.component.data {
	using System.Collections.Generic;
	using com.garrarel.snowstorm.template;
	using com.garrarel.snowstorm.template.attribute;

	/// <summary>
	/// TI pvp deck.
	/// Template of a IA deck
	/// </summary>
	[System.Serializable]
	[TemplateComponent]
	public class TIAPvpDeck : Template {

		/// <summary>
		/// The deck id define in the library.
		/// </summary>
		public string iaDeckId;

		/// <summary>
		/// The elo rating when that deck reset at the beginning of the month
		/// </summary>
		public double startingElo;
		
		/// <summary>
		/// Flag to know if the deck is valid and can be send to the player
		/// </summary>
		public bool isValid;

		/// <summary>
		/// Pool of name that can be display to the player
		/// </summary>
		public List<string> playerNames;											// So we can have different name even with the same Ia Deck

		/// <summary>
		/// The ia behavior combat to use.
		/// </summary>
		public string iaBehavior;

		/// <summary>
		/// playerNames prints as the list object, not as the names in it.
		/// </summary>
		public override string ToString() {
			return "[TIAPvpDeck iaDeckId=\"" + iaDeckId + "\", startingElo=\"" + startingElo + "\", isValid=\"" + isValid + "\", playerNames=\"" + playerNames + "\", iaBehavior=\"" + iaBehavior + "\"]";
		}
	}

}

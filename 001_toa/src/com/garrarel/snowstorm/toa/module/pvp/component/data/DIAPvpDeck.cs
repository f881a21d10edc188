namespace com.garrarel.snowstorm.toa.module.pvp.component.data {
	using System;
	using com.garrarel.entitysystem.attribute;
	using com.garrarel.entitysystem.entity.reference;

	/// <summary>
	/// DI pvp deck.
	/// Data of the IA deck that will be use when loaded in the cache
	/// </summary>
	[Serializable]
	[DataComponent]
	public class DIAPvpDeck {

		/// <summary>
		/// The original elo that will be used at the end of each month to reset all the Ia score
		/// </summary>
		public double originalElo;

		/// <summary>
		/// The actual elo of the Ia
		/// </summary>
		public double eloRating;

		/// <summary>
		/// Number of game play by this IA deck
		/// </summary>
		public long numberOfGamesPlayed;
		
		/// <summary>
		/// The all time win count.
		/// </summary>
		public long allTimeWinCount;
		
		/// <summary>
		/// The all time loss count.
		/// </summary>
		public long allTimeLossCount;

		/// <summary>
		/// The Ia deck template id.
		/// </summary>
		public string iaDeckTemplateId;

		/// <summary>
		/// The name given by the creator.
		/// </summary>
		public string templateName;

		/// <summary>
		/// Lists every field, so a new field must be added here to show up in logs.
		/// </summary>
		public override string ToString() {
			return "[DIAPvpDeck originalElo=\"" + originalElo + "\", eloRating=\"" + eloRating + "\", numberOfGamesPlayed=\"" + numberOfGamesPlayed + "\", allTimeWinCount=\"" + allTimeWinCount + "\", allTimeLossCount=\"" + allTimeLossCount + "\", iaDeckTemplateId=\"" + iaDeckTemplateId + "\", templateName=\"" + templateName + "\"]";
		}
	}

}

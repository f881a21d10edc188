namespace com.garrarel.snowstorm.toa.module.pvp.configuration {
	using System;
	using System.Collections.Generic;
	using com.garrarel.snowstorm.template;

	/// <summary>
	/// Elo rank.
	/// Represent a rank of the game
	/// This information is retrieve server side and can only be change there
	/// </summary>
	[Serializable]
	public class EloRank : Template {

		/// <summary>
		/// The rank define in the PVP module.
		/// Cf: CPvpStats.rank
		/// 		BEGINNER = 1;
		/// 		WOOD = 2;
		/// 		STEEL = 3;
		/// 		GOLD = 4;
		/// </summary>
		public int rank;

		/// <summary>
		/// The score to reach to be promoted to this rank
		/// </summary>
		public int scoreToReach;

		/// <summary>
		/// The diamond reward for the first time this rank is reach by the player
		/// </summary>
		public int firstTimeDiamondReward;

		/// <summary>
		/// The diamond reward for winning a fight when you reach daily diamond reward count.
		/// Cf: PvpConfiguration.victoryRequiredForDailyReward
		/// </summary>
		public int dailyDiamondReward;

		/// <summary>
		/// The k factor used during elo score calculation
		/// </summary>
		public int kFactor;
	
		/// <summary>
		/// The name of the icon to display in pvp battle scene
		/// </summary>
		public string iconName;
	
		/// <summary>
		/// The name of the image to display in pvp choice scene
		/// </summary>
		public string imageName;

		/// <summary>
		/// The initial Ai elo rating for this rank
		/// </summary>
		public float iaEloRating;

		/// <summary>
		/// List of deck (IDs) we can use for this rank
		/// </summary>
		public List<string> iaDeckList;

		/// <summary>
		/// The type of rank
		/// 		CASUAL = 0;
		/// 		RANKED = 1;
		/// </summary>
		public int rankType;

		public override string ToString() {
			return "[EloRank rank=\"" + rank + "\", scoreToReach=\"" + scoreToReach + "\", firstTimeDiamondReward=\"" + firstTimeDiamondReward + "\", dailyDiamondReward=\"" + dailyDiamondReward + "\", kFactor=\"" + kFactor + "\", iconName=\"" + iconName + "\", imageName=\"" + imageName + "\", iaEloRating=\"" + iaEloRating + "\", iaDeckList=\"" + iaDeckList + "\", rankType=\"" + rankType + "\"]";
		}
	}

}

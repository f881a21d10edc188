namespace com.garrarel.snowstorm.toa.module.pvp.component.data {
	using System;
	using com.garrarel.entitysystem.attribute;

	/// <summary>
	/// DP pvp stats.
	/// Contain all Pvp stats and information for a player
	/// </summary>
	[Serializable]
	[DataComponent]
	public class DPvpStats {

		/// <summary>
		/// The actual Elo rating of the player.
		/// </summary>
		public double eloRating;
		
		/// <summary>
		/// The rank of the player:
		/// 		BEGINNER = 1
		/// 		WOOD = 2
		/// 		STEEL = 3
		/// 		GOLD = 4
		/// </summary>
		public int rank;

		/// <summary>
		/// The selrofen rank.
		/// </summary>
		public long selrofenRank;

		/// <summary>
		/// Highest rank obtain by this player.
		/// </summary>
		public int highestRankObtained;

		/// <summary>
		/// Number of games this player played in total
		/// </summary>
		public int numberOfGamesPlayed;
		
		/// <summary>
		/// Unix timestamp representing the last time this player loggedIn
		/// </summary>
		public long lastTimerStart;

		/// <summary>
		/// Number of time the player won in order to get the Reward LootTable
		/// </summary>
		public int rewardWinCount;
		
		/// <summary>
		/// Number of week he played and won
		/// </summary>
		public int weeklyWinCount;
		
		/// <summary>
		/// Number of week he played and lost
		/// </summary>
		public int weeklyLossCount;
		
		/// <summary>
		/// Unique id of the last week reset
		/// </summary>
		public long lastWeeklyReset;
		
		/// <summary>
		/// Number of game he won in his PvP career.
		/// </summary>
		public int allTimeWinCount;
		
		/// <summary>
		/// Number of game he's lost in his PvP career.
		/// </summary>
		public int allTimeLossCount;

		/// <summary>
		/// Last time he was playing PvP
		/// </summary>
		public long lastPlayedTime;
		
		/// <summary>
		/// The pvp gacha last opening.
		/// </summary>
		public long pvpGachaLastOpening;

		/// <summary>
		/// Lists every field, so a new field must be added here to show up in logs.
		/// </summary>
		public override string ToString() {
			return "[DPvpStats eloRating=\"" + eloRating + "\", rank=\"" + rank + "\", selrofenRank=\"" + selrofenRank + "\", highestRankObtained=\"" + highestRankObtained + "\", numberOfGamesPlayed=\"" + numberOfGamesPlayed + "\", lastTimerStart=\"" + lastTimerStart + "\", rewardWinCount=\"" + rewardWinCount + "\", weeklyWinCount=\"" + weeklyWinCount + "\", weeklyLossCount=\"" + weeklyLossCount + "\", lastWeeklyReset=\"" + lastWeeklyReset + "\", allTimeWinCount=\"" + allTimeWinCount + "\", allTimeLossCount=\"" + allTimeLossCount + "\", lastPlayedTime=\"" + lastPlayedTime + "\", pvpGachaLastOpening=\"" + pvpGachaLastOpening + "\"]";
		}
	}

}

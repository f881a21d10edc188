namespace com.garrarel.snowstorm.toa.module.pvp.configuration {
	using System;
	using System.Collections.Generic;
	using com.garrarel.snowstorm.template;

	/// <summary>
	/// Pvp configuration.
	/// Contain all the general configuration of the PVP
	/// This information is retrieve server side and can only be change there
	/// </summary>
	[Serializable]
	public class PvpConfiguration : Template {

		/// <summary>
		/// List of EloRank Ids
		/// Used to construct a EloRank template by fetching the external configuration file
		/// </summary>
		public List<string> eloRankList;

		/// <summary>
		/// Number of victory required to obtein the Win Reward in PvP.
		/// Cf: CPvpStats.rewardWinCount
		/// </summary>
		public int victoryRequiredForDailyReward;
		
		/// <summary>
		/// The number of game the player must have played to be promote from Beginner rank to a normal one.
		/// </summary>
		public int numberOfGamesForBeginnerReward;

		/// <summary>
		/// The initial date we reset all pvp stats
		/// </summary>
		public DateTime initialWeeklyReset;

		/// <summary>
		/// Time to wait in hours before geting a PVP reward
		/// </summary>
		public int hoursBeforeDailyReward;

		/// <summary>
		/// The number at wich we hide a portion of the leaderboard
		/// </summary>
		public int hidenLeaderboardLimit;

		/// <summary>
		/// The hard currency reward you get for playing enough game to be promoted to a higher rank than the Beginner one
		/// </summary>
		public int hardCurrencyBeginnerReward;

		/// <summary>
		/// Timer in seconds for selecting the hand to play during a PVP fight.
		/// </summary>
		public int handSelectionTimerInSeconds;

		/// <summary>
		/// The initial rank to give to a player.
		/// </summary>
		public int initialRank;

		/// <summary>
		/// The initial elo rating to give to a player.
		/// </summary>
		public int initialEloRating;
		/// <summary>
		/// Distance at which the trainer hand will spawn on the trainer side after the user have put down his hand.
		/// </summary>
		public float trainerSpawnDistance;
		
		/// <summary>
		/// The delay given to the player to enter a game we're he got disconnected.
		/// </summary>
		public int kickDelay;


		/// <summary>
		/// With a player Elo of 1200 and a range of 100, opponents come from 1100 to 1300.
		/// </summary>
		public int eloSearchRange; 											// The elo span where players can be matched. Basically matched players range from (playerElo - this ElO search range to playerElo + this ElO search range )

		public override string ToString() {
			return "[PvpConfiguration eloRankList=\"" + eloRankList + "\", victoryRequiredForDailyReward=\"" + victoryRequiredForDailyReward + "\", numberOfGamesForBeginnerReward=\"" + numberOfGamesForBeginnerReward + "\", initialWeeklyReset=\"" + initialWeeklyReset + "\", hoursBeforeDailyReward=\"" + hoursBeforeDailyReward + "\", hidenLeaderboardLimit=\"" + hidenLeaderboardLimit + "\", hardCurrencyBeginnerReward=\"" + hardCurrencyBeginnerReward + "\", handSelectionTimerInSeconds=\"" + handSelectionTimerInSeconds + "\", initialRank=\"" + initialRank + "\", initialEloRating=\"" + initialEloRating + "\", trainerSpawnDistance=\"" + trainerSpawnDistance + "\", kickDelay=\"" + kickDelay + "\", eloSearchRange=\"" + eloSearchRange + "\"]";
		}
	}

}

/*
 * Message reporting whether a match was found, its identifiers and room name, and opponent
 * details, including whether the opponent is AI.
 */
namespace com.garrarel.snowstorm.toa.module.matchmaking.messaging
{
	public class PvpMatchAndOpponent
	{
		public bool matchFound;
		public string matchId;
		public string roomName;
		public string opponentName;
		public bool isVersusAi;
		public int opponentRank;
		public string opponentTrainerImage;
		public string opponentDeckId;
		public string opponentBehavior;
	}
}

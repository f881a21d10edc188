/*
 * Serializable matchmaking settings: a task interval as a long, a maximum number of turns, an
 * initial search rating and a per-turn search rating value. It also holds timeouts in seconds for
 * master takeover and cache expiration, and a default port with a port range. ToString prints each
 * value in quotes.
 */
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.player.component.data;
using System;

namespace com.garrarel.snowstorm.toa.module.matchmaking.configuration
{
	[Serializable]
	public class MatchmakingConfiguration : Template
	{
		public long taskInterval;

		public int maxNbTurns;

		public int initialSearchRating;

		public int searchRatingPerTurn;

		public int masterTakeOverTimeoutInSeconds;

		public int cacheExpirationInSeconds;

		public int defaultPort;

		public int portRange;

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"[MatchmakingConfiguration taskInterval=\"",
				this.taskInterval,
				"\", maxNbTurns=\"",
				this.maxNbTurns,
				"\", initialSearchRating=\"",
				this.initialSearchRating,
				"\", searchRatingPerTurn=\"",
				this.searchRatingPerTurn,
				"\", masterTakeOverTimeoutInSeconds=\"",
				this.masterTakeOverTimeoutInSeconds,
				"\", cacheExpirationInSeconds=\"",
				this.cacheExpirationInSeconds,
				"\", defaultPort=\"",
				this.defaultPort,
				"\", portRange=\"",
				this.portRange,
				"\"]"
			});
		}
	}
}

/*
 * Unity component that gives property access to a player's PvP statistics. Every property reads
 * and writes one field of the serializable DPvpStats part directly, with no checks or conversions.
 * Values set here are therefore exactly the values stored in that data part. Ratings and counters
 * are covered, along with several long fields for times: last timer start, weekly reset id, last
 * played time and last PvP gacha opening.
 */
using System;

namespace com.garrarel.snowstorm.toa.module.pvp.component {
	using UnityEngine;
	using com.garrarel.entitysystem.attribute;
	using com.garrarel.snowstorm.toa.module.pvp.component.data;

	/// <summary>
	/// Pvp stats.
	/// Component that hold all the pvp information of a player
	/// </summary>
	[Serializable]
	[AddComponentMenu("SnowStorm/CPvpStats")]
	public class CPvpStats : MonoBehaviour {

		#region Fields

		/// <summary>
		/// Must be assigned before any property is read or written, since each accessor
		/// dereferences it.
		/// </summary>
		[DataComponentPart]
		public DPvpStats dPvpStats;

		#endregion

		#region Accessors

		public double EloRating {
			get {
				return dPvpStats.eloRating;
			}
			set {
				dPvpStats.eloRating = value;
			}
		}

		public int Rank {
			get {
				return dPvpStats.rank;
			}
			set {
				dPvpStats.rank = value;
			}
		}

		/// <summary>
		/// Stored as a long, unlike Rank, which is an int.
		/// </summary>
		public long SelrofenRank {
			get {
				return dPvpStats.selrofenRank;
			}
			set {
				dPvpStats.selrofenRank = value;
			}
		}
		
		public int HighestRankObtained {
			get {
				return dPvpStats.highestRankObtained;
			}
			set {
				dPvpStats.highestRankObtained = value;
			}
		}

		public int NumberOfGamesPlayed {
			get {
				return dPvpStats.numberOfGamesPlayed;
			}
			set {
				dPvpStats.numberOfGamesPlayed = value;
			}
		}

		/// <summary>
		/// Kept as a long like the other time fields, and passed through without any unit
		/// conversion.
		/// </summary>
		public long LastTimerStart {
			get {
				return dPvpStats.lastTimerStart;
			}
			set {
				dPvpStats.lastTimerStart = value;
			}
		}

		public int RewardWinCount {
			get {
				return dPvpStats.rewardWinCount;
			}
			set {
				dPvpStats.rewardWinCount = value;
			}
		}
		
		public int WeeklyWinCount {
			get {
				return dPvpStats.weeklyWinCount;
			}
			set {
				dPvpStats.weeklyWinCount = value;
			}
		}
		
		public int WeeklyLossCount {
			get {
				return dPvpStats.weeklyLossCount;
			}
			set {
				dPvpStats.weeklyLossCount = value;
			}
		}
		
		public long LastWeeklyReset {
			get {
				return dPvpStats.lastWeeklyReset;
			}
			set {
				dPvpStats.lastWeeklyReset = value;
			}
		}
		
		public int AllTimeWinCount {
			get {
				return dPvpStats.allTimeWinCount;
			}
			set {
				dPvpStats.allTimeWinCount = value;
			}
		}
		
		public int AllTimeLossCount {
			get {
				return dPvpStats.allTimeLossCount;
			}
			set {
				dPvpStats.allTimeLossCount = value;
			}
		}
		
		public long LastPlayedTime {
			get {
				return dPvpStats.lastPlayedTime;
			}
			set {
				dPvpStats.lastPlayedTime = value;
			}
		}

		public long PvpGachaLastOpening {
			get {
				return dPvpStats.pvpGachaLastOpening;
			}
			set {
				dPvpStats.pvpGachaLastOpening = value;
			}
		}

		#endregion

	}

}

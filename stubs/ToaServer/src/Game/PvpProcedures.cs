// Stand-in for the game's server: matchmaking (two searching players meet, else the AI) and PvP results.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using com.garrarel.snowstorm.toa.module.ai.component.data;
using com.garrarel.snowstorm.toa.module.deck.component.data;
using com.garrarel.snowstorm.toa.module.matchmaking.messaging;
using com.garrarel.snowstorm.toa.module.pvp.component.data;
using com.garrarel.snowstorm.toa.module.pvp.messaging;
using com.garrarel.snowstorm.toa.module.trainer.component.data;

namespace ToaServer.Game
{
    public static class PvpProcedures
    {
        public static void Register(GameWorld world)
        {
            world.Register("StartMatchmaking", (session, player, p) =>
            {
                StartMatchmaking(world, session, player, Ids.Value(GameWorld.Arg<com.garrarel.entitysystem.entity.EntityId>(p, 0)));
                return null;
            });
            world.Register("LeaveMatchmaking", (session, player, p) =>
            {
                if (player.Match != null && player.Match.Queued)
                {
                    player.Match = null;
                    return true;
                }
                return false;
            });
            world.Register("CheckCurrentPvpGame", (session, player, p) =>
            {
                var match = player.Match;
                if (match == null || match.Queued)
                {
                    return new PvpMatchAndOpponent { matchFound = false, matchId = string.Empty, roomName = string.Empty, opponentName = string.Empty, opponentTrainerImage = string.Empty, opponentDeckId = string.Empty, opponentBehavior = string.Empty };
                }
                bool versusAi = match.RoomName == null;
                return new PvpMatchAndOpponent
                {
                    matchFound = true,
                    matchId = match.MatchId,
                    roomName = match.RoomName ?? string.Empty,
                    opponentName = match.OpponentName,
                    isVersusAi = versusAi,
                    opponentRank = versusAi ? player.PvpStats.rank : match.OpponentRank,
                    opponentTrainerImage = match.OpponentTrainerImage ?? string.Empty,
                    opponentDeckId = versusAi ? match.IaDeckId : match.OpponentDeckId,
                    opponentBehavior = match.Behavior ?? string.Empty
                };
            }, false);
            world.Register("CompletePvpFight", (session, player, p) => Complete(player, GameWorld.Arg<int>(p, 0)));
            // A match found but never completed (the client left or crashed) counts as a loss; a search still
            // queued is dropped.
            world.Register("CheckExistingGame", (session, player, p) =>
            {
                if (player.Match != null && !player.Match.Queued)
                {
                    return Complete(player, (int)EMatchResult.LOOSER);
                }
                player.Match = null;
                return Rules.NewReward(player);
            });
            // Disconnection/Reconnection have no caller in the client; they change nothing.
            world.Register("Disconnection", (session, player, p) => null, false);
            world.Register("Reconnection", (session, player, p) => null, false);
        }

        /// <summary>Weekly counters restart when a week has passed since lastWeeklyReset.</summary>
        public static void WeeklyReset(PlayerState player, long now)
        {
            const long week = 7L * 24 * 3600 * 1000;
            var stats = player.PvpStats;
            if (now - stats.lastWeeklyReset >= week)
            {
                stats.weeklyWinCount = 0;
                stats.weeklyLossCount = 0;
                stats.lastWeeklyReset = now - (now - stats.lastWeeklyReset) % week;
            }
        }

        /// <summary>
        /// The deck must be the player's and full (numberOfCardsInDeck cards, a trainer). Another player still
        /// searching (and connected) is paired with this one at once (see Pair). Otherwise the search ends with the AI: after ServerSettings.MatchmakingDelayMs the NoOpponentFound notification names an IADeck of
        /// the player's EloRank.iaDeckList (an id there may also name a TIAPvpDeck: its iaDeckId, playerNames and
        /// iaBehavior are used), an opponent name (the TIAPvpDeck's, else the IADeck's deckName) and an AI behaviour
        /// (the TIAPvpDeck's, else the first AiTemplate).
        /// </summary>
        private static void StartMatchmaking(GameWorld world, Session session, PlayerState player, string deckId)
        {
            var deck = player.DeckById(deckId);
            int size = GameData.Deck.numberOfCardsInDeck;
            if (deck == null || deck.TrainerId == null || (size > 0 && deck.CardList.Count != size))
            {
                throw GameWorld.Refuse("DeckNotReady", "The deck " + deckId + " is not a full deck of the player.");
            }
            var match = new MatchState { MatchId = Ids.New(), DeckId = deckId, Queued = true };
            player.Match = match;
            foreach (var other in world.Players.Where(o => o != player && o.Match != null && o.Match.Queued))
            {
                var otherSession = world.Server.Sessions.FirstOrDefault(s => s.Connected && GameWorld.PlayerOf(s) == other);
                if (otherSession != null)
                {
                    Pair(world, player, session, other, otherSession);
                    return;
                }
            }
            ChooseOpponent(player, match);
            int delay = Math.Max(0, world.Server.Settings.MatchmakingDelayMs);
            Task.Delay(delay).ContinueWith(t =>
            {
                lock (world.Lock)
                {
                    if (player.Match != match || !match.Queued)
                    {
                        return;
                    }
                    match.Queued = false;
                    world.Save(player);
                }
                session.Notify("NoOpponentFound", match.MatchId, match.IaDeckId, match.OpponentName, match.Behavior);
            });
        }

        /// <summary>
        /// Two searching players meet in a new Photon room (the relay beside the server carries the match): each gets
        /// OpponentFound(match id, room, the other's name, rank, deck trainer's matchImg, deck id) and is rated
        /// against the other's current Elo.
        /// </summary>
        private static void Pair(GameWorld world, PlayerState playerA, Session sessionA, PlayerState playerB, Session sessionB)
        {
            MatchState a = playerA.Match, b = playerB.Match;
            string room = "toa-" + a.MatchId;
            Meet(a, playerB, b.DeckId, room);
            Meet(b, playerA, a.DeckId, room);
            b.MatchId = a.MatchId;
            world.Save(playerB);
            foreach (var (session, match) in new[] { (sessionA, a), (sessionB, b) })
            {
                session.Notify("OpponentFound", match.MatchId, match.RoomName, match.OpponentName, match.OpponentRank, match.OpponentTrainerImage, match.OpponentDeckId);
            }
        }

        private static void Meet(MatchState match, PlayerState opponent, string opponentDeckId, string room)
        {
            var trainer = opponent.TrainerById(opponent.DeckById(opponentDeckId).TrainerId);
            var template = trainer != null ? GameData.Get<TTrainer>(trainer.TemplateId) : null;
            match.Queued = false;
            match.RoomName = room;
            match.OpponentName = string.IsNullOrEmpty(opponent.Player.playerName) ? opponent.Player.userName : opponent.Player.playerName;
            match.OpponentRank = opponent.PvpStats.rank;
            match.OpponentTrainerImage = template != null ? template.matchImg : string.Empty;
            match.OpponentDeckId = opponentDeckId;
            match.OpponentElo = opponent.PvpStats.eloRating;
        }

        private static void ChooseOpponent(PlayerState player, MatchState match)
        {
            var rank = Rules.CurrentRank(player) ?? GameData.Ranks().FirstOrDefault();
            var candidates = rank != null && rank.iaDeckList != null ? rank.iaDeckList.Where(id => id != null).ToList() : new List<string>();
            if (candidates.Count == 0)
            {
                candidates = (GameData.Deck.defaultDeckList ?? new List<string>()).ToList();
            }
            if (candidates.Count == 0)
            {
                candidates = GameData.All<IADeck>().Select(d => d.Id).ToList();
            }
            var chosen = candidates.Count > 0 ? candidates[player.Next(candidates.Count)] : null;
            var pvpDeck = GameData.Get<TIAPvpDeck>(chosen) ?? GameData.All<TIAPvpDeck>().FirstOrDefault(d => d.iaDeckId == chosen);
            var iaDeckId = pvpDeck != null && GameData.Get<IADeck>(chosen) == null ? pvpDeck.iaDeckId : chosen;
            var iaDeck = GameData.Get<IADeck>(iaDeckId);
            match.IaDeckId = iaDeckId;
            match.OpponentName = pvpDeck != null && pvpDeck.playerNames != null && pvpDeck.playerNames.Count > 0
                ? pvpDeck.playerNames[player.Next(pvpDeck.playerNames.Count)]
                : (iaDeck != null && !string.IsNullOrEmpty(iaDeck.deckName) ? iaDeck.deckName : "Opponent");
            var behavior = pvpDeck != null ? pvpDeck.iaBehavior : null;
            if (GameData.Get<AiTemplate>(behavior) == null)
            {
                var first = GameData.All<AiTemplate>().FirstOrDefault();
                behavior = first != null ? first.Id : string.Empty;
            }
            match.Behavior = behavior;
            double elo;
            if (iaDeckId == null || !player.AiDeckElo.TryGetValue(iaDeckId, out elo))
            {
                elo = pvpDeck != null && pvpDeck.startingElo > 0 ? pvpDeck.startingElo : (rank != null ? rank.iaEloRating : player.PvpStats.eloRating);
            }
            match.OpponentElo = elo;
        }

        /// <summary>
        /// Settles the match: Elo with the current EloRank's kFactor (32 when 0) against the opponent's Elo (the other
        /// player's when paired, else the AI deck's, which moves the other way, kept per player); rank = highest EloRank reached. A new best rank pays its
        /// firstTimeDiamondReward once. numberOfGamesPlayed reaching numberOfGamesForBeginnerReward pays
        /// hardCurrencyBeginnerReward. A win after the daily timer (lastTimerStart) counts toward the daily reward:
        /// at victoryRequiredForDailyReward wins, dailyDiamondReward HC and the timer restarts for
        /// hoursBeforeDailyReward. DISCONNECTED is a loss. Without a match (none started or already settled) the
        /// opponent is rated at the rank's iaEloRating. selrofenRank (a leaderboard place) stays as it is.
        /// </summary>
        private static GameReward Complete(PlayerState player, int result)
        {
            long now = GameWorld.Now();
            WeeklyReset(player, now);
            var stats = player.PvpStats;
            var pvp = GameData.Pvp;
            var reward = Rules.NewReward(player);
            bool win = result == (int)EMatchResult.WINNER;
            var match = player.Match;
            player.Match = null;
            var rank = Rules.CurrentRank(player);
            double opponentElo = match != null && !match.Queued ? match.OpponentElo : (rank != null ? rank.iaEloRating : stats.eloRating);
            double k = rank != null && rank.kFactor > 0 ? rank.kFactor : 32;
            double expected = 1.0 / (1.0 + Math.Pow(10, (opponentElo - stats.eloRating) / 400.0));
            double change = k * ((win ? 1.0 : 0.0) - expected);
            Rules.SetRating(player, stats.eloRating + change);
            if (match != null && match.IaDeckId != null)
            {
                player.AiDeckElo[match.IaDeckId] = Math.Max(0, opponentElo - change);
            }

            if (stats.rank > stats.highestRankObtained)
            {
                stats.highestRankObtained = stats.rank;
                var best = GameData.Rank(stats.rank);
                reward.newBestRankObtained = stats.rank;
                reward.hardCurrencyWonFromNewBestRank = best != null ? best.firstTimeDiamondReward : 0;
                player.AddCurrency((int)ECurrency.HARD, reward.hardCurrencyWonFromNewBestRank);
            }
            stats.numberOfGamesPlayed++;
            if (pvp.numberOfGamesForBeginnerReward > 0 && stats.numberOfGamesPlayed == pvp.numberOfGamesForBeginnerReward && pvp.hardCurrencyBeginnerReward > 0)
            {
                player.AddCurrency((int)ECurrency.HARD, pvp.hardCurrencyBeginnerReward);
                reward.hardCurrency.Add(pvp.hardCurrencyBeginnerReward);
            }
            if (win)
            {
                stats.weeklyWinCount++;
                stats.allTimeWinCount++;
                if (now > stats.lastTimerStart)
                {
                    stats.rewardWinCount++;
                    if (stats.rewardWinCount >= Math.Max(1, pvp.victoryRequiredForDailyReward))
                    {
                        var current = Rules.CurrentRank(player);
                        reward.hardCurrencyWonFromDailyQuest = current != null ? current.dailyDiamondReward : 0;
                        player.AddCurrency((int)ECurrency.HARD, reward.hardCurrencyWonFromDailyQuest);
                        stats.rewardWinCount = 0;
                        stats.lastTimerStart = now + pvp.hoursBeforeDailyReward * 3600000L;
                    }
                }
            }
            else
            {
                stats.weeklyLossCount++;
                stats.allTimeLossCount++;
            }
            stats.lastPlayedTime = now;

            reward.ratingAfter = stats.eloRating;
            reward.rankAfter = stats.rank;
            reward.selrofenRankAfter = stats.selrofenRank;
            reward.otherEntitiesUpdated.Add(Entities.PvpStats(player));
            reward.otherEntitiesUpdated.AddRange(Entities.Currencies(player));
            return reward;
        }
    }
}

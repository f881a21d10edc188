// Tests of the PvP job, run from the start: a new player reaches level 3 through the cheat module's AddLevel, opens
// the PvP screen, picks a deck and searches; the server stand-in finds the AI. Cancelling the search returns to the
// PvP screen; a match left unfinished is settled as a loss when the player comes back (CheckExistingGame).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToaPlayer;
using ToaServer;
using ToaServer.Game;
using TMPro;
using toa;
using UnityEngine;
using Xunit;

namespace Toa.Tests.Jobs
{
    [Collection("MainDriver")]
    public class PvpTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "toa-pvp-" + Guid.NewGuid().ToString("N"));
        private readonly string mTrusted = WWW.TrustedCertificatePath;
        private readonly string mDataPath = Application.persistentDataPath;
        private readonly string mResources = Resources.RootPath;
        private readonly List<string> mErrors = new List<string>();
        private readonly Application.LogCallback mOnLog;
        private ToaServer.Server mServer;
        private PlayerHost mPlayer;

        public PvpTests()
        {
            mOnLog = (message, stack, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception)
                {
                    mErrors.Add(message + "\n" + stack);
                }
            };
            Application.logMessageReceived += mOnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= mOnLog;
            if (mPlayer != null)
            {
                mPlayer.Shutdown();
            }
            if (mServer != null)
            {
                mServer.Dispose();
            }
            WWW.TrustedCertificatePath = mTrusted;
            Application.persistentDataPath = mDataPath;
            Resources.RootPath = mResources;
            if (Directory.Exists(mFolder))
            {
                Directory.Delete(mFolder, true);
            }
        }

        /// <summary>Server (AI found after that delay), a new player skipping the tutorial, two AddLevel cheats: level 3.</summary>
        private void StartAtLevel3(int matchmakingDelayMs, int eloRatingCheats = 0, int cardLevelCheats = 0)
        {
            mServer = new ToaServer.Server(new ServerSettings
            {
                HttpPort = 0, TcpPort = 0, MatchmakingDelayMs = matchmakingDelayMs,
                CertificatePath = Path.Combine(mFolder, "localhost.pem"), PlayersPath = Path.Combine(mFolder, "players")
            });
            mServer.Start();
            mPlayer = new PlayerHost(new PlayerSettings
            {
                DataPath = Path.Combine(mFolder, "data"),
                TrustedCertificatePath = mServer.CertificatePath,
                RoutingUrl = "https://localhost:" + mServer.HttpPort + "/",
                Log = "errors"
            });
            mPlayer.Boot();
            Assert.True(mPlayer.RunUntil(() => mPlayer.IsShown("POPUP_FactionSelection"), 60), "no faction selection:\n" + mPlayer.Show());
            mPlayer.Press("PopupFactionSelection.OnSkipTutorial");
            Assert.True(mPlayer.RunUntil(() => mPlayer.IsShown("SCREEN_MainMenu") && !mPlayer.IsShown("SCREEN_Loading"), 30), "no main menu:\n" + mPlayer.Show());
            Assert.Equal("1", Text("SCREEN_MainMenu", "Player/Level"));

            mPlayer.Press("ScreenMainMenu.OnCheatConsolePressed");
            Assert.True(mPlayer.RunUntil(() => !string.IsNullOrEmpty(Text("POPUP_Cheat", "Panel/Cheat1/Label")), 5), "no cheat popup:\n" + mPlayer.Show());
            Assert.Equal("Add 10 to ELO rating", Text("POPUP_Cheat", "Panel/Cheat3/Label"));
            for (int i = 1; i <= eloRatingCheats; i++)
            {
                mPlayer.Press("PopupCheat.OnCheat3Pressed");
                Assert.True(mPlayer.RunUntil(() => Account().PvpStats.eloRating == 1000 + 10 * i, 10), "no rating cheat");
            }
            mPlayer.Press("CheatPaging.OnNextPressed");
            Assert.Equal("Add one level", Text("POPUP_Cheat", "Panel/Cheat3/Label"));
            mPlayer.Press("PopupCheat.OnCheat3Pressed");
            Assert.True(mPlayer.RunUntil(() => Text("SCREEN_MainMenu", "Player/Level") == "2", 10), "no level 2:\n" + mPlayer.Show());
            mPlayer.Press("PopupCheat.OnCheat3Pressed");
            Assert.True(mPlayer.RunUntil(() => Text("SCREEN_MainMenu", "Player/Level") == "3", 10), "no level 3:\n" + mPlayer.Show());
            Assert.Equal("Up all cards", Text("POPUP_Cheat", "Panel/Cheat4/Label"));
            for (int i = 1; i <= cardLevelCheats; i++)
            {
                mPlayer.Press("PopupCheat.OnCheat4Pressed");
                Assert.True(mPlayer.RunUntil(() => Account().Cards.All(c => c.Level == 1 + i), 10), "no card level cheat");
            }
            mPlayer.Press("PopupCheat.OnBackPressed");
            Assert.True(mPlayer.RunUntil(() => !mPlayer.IsShown("POPUP_Cheat"), 5));
            Assert.Equal(3, Account().Level.level);
        }

        /// <summary>Main menu -> ScreenPvp -> Play -> the first deck -> the matchmaking popup.</summary>
        private void SearchFromTheMenu()
        {
            mPlayer.Press("ScreenMainMenu.OnMultiplayerModePressed");
            Assert.True(mPlayer.RunUntil(() => mPlayer.IsShown("SCREEN_Pvp") && !mPlayer.IsShown("SCREEN_Loading"), 30), "no PvP screen:\n" + mPlayer.Show());
            Assert.Equal("GamePVP", HostLoop.CurrentSceneName);
            mPlayer.Press("ScreenPvp.OnPlayPressed");
            Assert.True(mPlayer.RunUntil(() => mPlayer.FindObject("DeckButton(Clone)") != null, 10), "no deck to pick:\n" + mPlayer.Show());
            mPlayer.Click(mPlayer.FindObject("DeckButton(Clone)"), 0, 0);
            Assert.True(mPlayer.RunUntil(() => mPlayer.IsShown("POPUP_Matchmaking"), 10), "no matchmaking popup:\n" + mPlayer.Show());
        }

        private PlayerState Account()
        {
            lock (mServer.Game.Lock)
            {
                return mServer.Game.Players.Single();
            }
        }

        private string Text(string screen, string path)
        {
            FrimaEngine.UIScreen shown = mPlayer.FindScreen(screen);
            Transform child = shown != null ? shown.transform.Find(path) : null;
            return child != null ? child.GetComponent<TMP_Text>().text : null;
        }

        /// <summary>The hand's cards.</summary>
        private static List<Card> HandCards()
        {
            var player = global::Player.CurrentPlayer;
            return player != null && player.GetComponent<Hand>() != null ? player.GetComponent<Hand>().Cards.Where(c => c != null).ToList() : new List<Card>();
        }

        private static bool IsPlaying
        {
            get { return toa.GameController.CurrentState == toa.GameController.EGameState.Playing && !toa.GameController.IsGameOver; }
        }

        /// <summary>
        /// Taps the tank when its upgrade is paid for (as the AI upgrades its own), then drags each card the essence pays
        /// for up onto the battleground; with none and a full tank or an empty hand, draws.
        /// </summary>
        private void PlayCards()
        {
            EssenceTank essence = global::Player.CurrentPlayer.EssenceTank;
            if (IsPlaying && essence.CanUpgrade())
            {
                mPlayer.Click(mPlayer.FindObject("m_TankUi"), 0, 0);
            }
            int played = 0;
            foreach (Card card in HandCards())
            {
                if (IsPlaying && essence.CanUseEssence(card.Info.cost))
                {
                    mPlayer.Drag(card.gameObject, 640, 60, 640, 520, 6);
                    played++;
                }
            }
            if (IsPlaying && played == 0 && (essence.IsFull || HandCards().Count == 0))
            {
                mPlayer.Press("ScreenBattleHud.OnDrawPressed");
            }
        }

        [Fact]
        public void APlayerAtLevel3WinsAMatchAgainstTheAiAndItsRatingAndRankChange()
        {
            // 1090 through the rating cheat: one win passes EloRank_2 (1100); the cards four levels up (the AI's
            // deck plays level-2 cards).
            StartAtLevel3(500, 9, 4);
            SearchFromTheMenu();
            // NoOpponentFound: the match starts against the Selrofen AI with the deck the server named.
            Assert.True(mPlayer.RunUntil(() => mPlayer.IsShown("POPUP_StartingHand") && !mPlayer.IsShown("SCREEN_Loading") && HandCards().Count > 0, 60), "no starting hand:\n" + mPlayer.Show() + string.Join("\n", mErrors));
            MatchState match = Account().Match;
            Assert.NotNull(match);
            Assert.False(match.Queued);
            var selrofen = UnityEngine.Object.FindObjectOfType<toa.SelrofenPlayer>();
            Assert.NotNull(selrofen);
            Assert.Equal(match.IaDeckId, selrofen.DeckId);
            Assert.Equal(match.OpponentName, toa.GameController.GetOpponentData().mName);

            long hardBefore = Account().Currency((int)ECurrency.HARD).Quantity;
            mPlayer.Press("PopupStartingHand.OnConfirmPressed");
            Assert.True(mPlayer.RunUntil(() => IsPlaying, 30), "not playing:\n" + mPlayer.Show());
            Assert.True(toa.GameController.IsPvp && toa.GameController.IsPlayingVersusIA);
            // The battle runs as fast as the frames go (no server call until its end).
            mPlayer.Settings.RealTime = false;
            try
            {
                Assert.True(mPlayer.RunUntil(() =>
                {
                    PlayCards();
                    return !IsPlaying;
                }, 600), "the match does not end");
            }
            finally
            {
                mPlayer.Settings.RealTime = true;
            }
            Assert.True(mPlayer.RunUntil(() => mPlayer.IsShown("POPUP_PvpVictory") || mPlayer.IsShown("POPUP_PvpDefeat"), 30), "no result:\n" + mPlayer.Show() + string.Join("\n", mErrors));
            Assert.True(mPlayer.IsShown("POPUP_PvpVictory"), "not won:\n" + mPlayer.Show());

            // CompletePvpFight(WINNER): Elo against the AI deck with EloRank_1's kFactor (40), rank 2 reached for the
            // first time (its firstTimeDiamondReward, 20), one daily win of 3, one game of the newcomer's 5.
            PlayerState account = Account();
            Assert.Null(account.Match);
            double expected = 1.0 / (1.0 + Math.Pow(10, (match.OpponentElo - 1090.0) / 400.0));
            Assert.Equal(1090.0 + 40 * (1 - expected), account.PvpStats.eloRating, 6);
            Assert.Equal(2, account.PvpStats.rank);
            Assert.Equal(2, account.PvpStats.highestRankObtained);
            Assert.Equal(1, account.PvpStats.numberOfGamesPlayed);
            Assert.Equal(1, account.PvpStats.allTimeWinCount);
            Assert.Equal(1, account.PvpStats.rewardWinCount);
            Assert.Equal(hardBefore + 20, account.Currency((int)ECurrency.HARD).Quantity);
            Assert.Equal("+" + (int)(account.PvpStats.eloRating - 1090.0), Text("POPUP_PvpVictory", "VictoryPointsPanel/Value"));

            // Taps: the rating change, the rank bar rising into rank 2 with its first-time bonus, then back to the PvP
            // screen (taps before the bar settles are ignored).
            var popup = (toa.PopupPvpReward)mPlayer.FindScreen("POPUP_PvpVictory");
            Assert.True(mPlayer.RunUntil(() => popup.mIsPopupReady, 10));
            mPlayer.Click(mPlayer.FindObject("POPUP_PvpVictory"), 0, 0);
            Assert.True(mPlayer.RunUntil(() => Text("POPUP_PvpVictory", "FirstTimeBonus/Value") == "x20", 20), "no first-time rank bonus:\n" + mPlayer.Show());
            Assert.Equal("3", Text("POPUP_PvpVictory", "RankPanel/Rank/Standard/Value"));
            for (int i = 0; i < 40 && mPlayer.IsShown("POPUP_PvpVictory"); i++)
            {
                mPlayer.Click(mPlayer.FindObject("POPUP_PvpVictory"), 0, 0);
                mPlayer.Wait(0.5f);
            }
            Assert.True(mPlayer.RunUntil(() => mPlayer.IsShown("SCREEN_Pvp") && !mPlayer.IsShown("SCREEN_Loading") && !mPlayer.IsShown("SCREEN_Battleground"), 30), "not back on the PvP screen:\n" + mPlayer.Show());
            Assert.Equal(account.PvpStats.eloRating.ToString("0"), Text("SCREEN_Pvp", "VictoryPoints"));
            Assert.Equal("3", Text("SCREEN_Pvp", "Rank/Standard/Value"));
            // The daily reward's first slot filled, the newcomer bonus still shown.
            Transform pvp = mPlayer.FindScreen("SCREEN_Pvp").transform;
            Assert.True(pvp.Find("DailyReward/Slot1").GetComponent<Animator>().GetBool("Filled"));
            Assert.True(pvp.Find("DailyReward/Slot2").GetComponent<Animator>().GetBool("Hole"));
            Assert.True(pvp.Find("FirstBattleReward").gameObject.activeSelf);
            Assert.Equal("x20", Text("SCREEN_Pvp", "FirstBattleReward/Reward"));
            Assert.True(mErrors.Count == 0, string.Join("\n", mErrors.Distinct()));
        }

        [Fact]
        public void ACancelledSearchLeavesMatchmakingAndReturnsToThePvpScreen()
        {
            StartAtLevel3(60000);
            SearchFromTheMenu();
            Assert.True(mPlayer.RunUntil(() => Account().Match != null && Account().Match.Queued, 20), "no search on the server");

            mPlayer.Press("PopupMatchmaking.OnCancelPressed");
            Assert.True(mPlayer.RunUntil(() => !mPlayer.IsShown("POPUP_Matchmaking"), 10), "the search was not cancelled:\n" + mPlayer.Show());
            Assert.True(mPlayer.RunUntil(() => mPlayer.IsShown("SCREEN_Pvp") && !mPlayer.IsShown("SCREEN_Loading") && !mPlayer.IsShown("SCREEN_Battleground"), 20), "not back on the PvP screen:\n" + mPlayer.Show());
            Assert.Equal("GamePVP", HostLoop.CurrentSceneName);
            Assert.Null(Account().Match);
            Assert.Equal(0, Account().PvpStats.numberOfGamesPlayed);
            Assert.Equal(1000.0, Account().PvpStats.eloRating);
            Assert.Equal("1000", Text("SCREEN_Pvp", "VictoryPoints"));
        }

        [Fact]
        public void AMatchLeftUnfinishedIsSettledAsALossWhenThePlayerComesBack()
        {
            StartAtLevel3(500);
            SearchFromTheMenu();
            // The server finds the AI (NoOpponentFound): the match is on; the player quits before its end.
            Assert.True(mPlayer.RunUntil(() => Account().Match != null && !Account().Match.Queued, 20), "no match on the server");
            Assert.True(mPlayer.RunUntil(() => Text("POPUP_Matchmaking", "Opponent/Name") == Account().Match.OpponentName, 10), "no opponent shown:\n" + mPlayer.Show());
            mPlayer.Shutdown();

            mPlayer.Boot();
            Assert.True(mPlayer.RunUntil(() => mPlayer.IsShown("SCREEN_MainMenu") && !mPlayer.IsShown("SCREEN_Loading"), 60), "no main menu after the restart:\n" + mPlayer.Show());
            PlayerState account = Account();
            Assert.Null(account.Match);
            Assert.Equal(1, account.PvpStats.numberOfGamesPlayed);
            Assert.Equal(1, account.PvpStats.allTimeLossCount);
            Assert.True(account.PvpStats.eloRating < 1000, "rating " + account.PvpStats.eloRating);
            string rating = account.PvpStats.eloRating.ToString("0");
            mPlayer.Press("ScreenMainMenu.OnMultiplayerModePressed");
            Assert.True(mPlayer.RunUntil(() => mPlayer.IsShown("SCREEN_Pvp") && !mPlayer.IsShown("SCREEN_Loading"), 30), "no PvP screen:\n" + mPlayer.Show() + string.Join("\n", mErrors));
            Assert.Equal(rating, Text("SCREEN_Pvp", "VictoryPoints"));
        }
    }
}

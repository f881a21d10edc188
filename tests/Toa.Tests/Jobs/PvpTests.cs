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
    public class PvpTests : JobRun
    {
        /// <summary>The AI opponent found after that delay, a new player skipping the tutorial, two AddLevel cheats: level 3.</summary>
        private void StartAtLevel3(int matchmakingDelayMs, int eloRatingCheats = 0, int cardLevelCheats = 0)
        {
            Settings.MatchmakingDelayMs = matchmakingDelayMs;
            BootToMenu();
            Assert.Equal("1", Text("SCREEN_MainMenu", "Player/Level"));

            Player.Press("ScreenMainMenu.OnCheatConsolePressed");
            Assert.True(Player.RunUntil(() => !string.IsNullOrEmpty(Text("POPUP_Cheat", "Panel/Cheat1/Label")), 5), "no cheat popup:\n" + Player.Show());
            Assert.Equal("Add 10 to ELO rating", Text("POPUP_Cheat", "Panel/Cheat3/Label"));
            for (int i = 1; i <= eloRatingCheats; i++)
            {
                Player.Press("PopupCheat.OnCheat3Pressed");
                Assert.True(Player.RunUntil(() => Account.PvpStats.eloRating == 1000 + 10 * i, 10), "no rating cheat");
            }
            Player.Press("CheatPaging.OnNextPressed");
            Assert.Equal("Add one level", Text("POPUP_Cheat", "Panel/Cheat3/Label"));
            Player.Press("PopupCheat.OnCheat3Pressed");
            Assert.True(Player.RunUntil(() => Text("SCREEN_MainMenu", "Player/Level") == "2", 10), "no level 2:\n" + Player.Show());
            Player.Press("PopupCheat.OnCheat3Pressed");
            Assert.True(Player.RunUntil(() => Text("SCREEN_MainMenu", "Player/Level") == "3", 10), "no level 3:\n" + Player.Show());
            Assert.Equal("Up all cards", Text("POPUP_Cheat", "Panel/Cheat4/Label"));
            for (int i = 1; i <= cardLevelCheats; i++)
            {
                Player.Press("PopupCheat.OnCheat4Pressed");
                Assert.True(Player.RunUntil(() => Account.Cards.All(c => c.Level == 1 + i), 10), "no card level cheat");
            }
            Player.Press("PopupCheat.OnBackPressed");
            Assert.True(Player.RunUntil(() => !Player.IsShown("POPUP_Cheat"), 5));
            Assert.Equal(3, Account.Level.level);
        }

        /// <summary>Main menu -> ScreenPvp -> Play -> the first deck -> the matchmaking popup.</summary>
        private void SearchFromTheMenu()
        {
            Player.Press("ScreenMainMenu.OnMultiplayerModePressed");
            Assert.True(Player.RunUntil(() => Player.IsShown("SCREEN_Pvp") && !Player.IsShown("SCREEN_Loading"), 30), "no PvP screen:\n" + Player.Show());
            Assert.Equal("GamePVP", HostLoop.CurrentSceneName);
            Player.Press("ScreenPvp.OnPlayPressed");
            Assert.True(Player.RunUntil(() => Player.FindObject("DeckButton(Clone)") != null, 10), "no deck to pick:\n" + Player.Show());
            Player.Click(Player.FindObject("DeckButton(Clone)"), 0, 0);
            Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_Matchmaking"), 10), "no matchmaking popup:\n" + Player.Show());
        }

        private string Text(string screen, string path)
        {
            FrimaEngine.UIScreen shown = Player.FindScreen(screen);
            Transform child = shown != null ? shown.transform.Find(path) : null;
            return child != null ? child.GetComponent<TMP_Text>().text : null;
        }

        [Fact]
        public void APlayerAtLevel3WinsAMatchAgainstTheAiAndItsRatingAndRankChange()
        {
            // 1090 through the rating cheat: one win passes EloRank_2 (1100); the cards four levels up (the AI's
            // deck plays level-2 cards).
            StartAtLevel3(500, 9, 4);
            SearchFromTheMenu();
            // NoOpponentFound: the match starts against the Selrofen AI with the deck the server named.
            Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_StartingHand") && !Player.IsShown("SCREEN_Loading") && HandCards().Count > 0, 60), "no starting hand:\n" + Player.Show() + string.Join("\n", Errors));
            MatchState match = Account.Match;
            Assert.NotNull(match);
            Assert.False(match.Queued);
            var selrofen = UnityEngine.Object.FindObjectOfType<toa.SelrofenPlayer>();
            Assert.NotNull(selrofen);
            Assert.Equal(match.IaDeckId, selrofen.DeckId);
            Assert.Equal(match.OpponentName, toa.GameController.GetOpponentData().mName);

            long hardBefore = Account.Currency((int)ECurrency.HARD).Quantity;
            Player.Press("PopupStartingHand.OnConfirmPressed");
            Assert.True(Player.RunUntil(() => IsPlaying, 30), "not playing:\n" + Player.Show());
            Assert.True(toa.GameController.IsPvp && toa.GameController.IsPlayingVersusIA);
            Fast(() => Assert.True(Player.RunUntil(() =>
            {
                PlayCards();
                return !IsPlaying;
            }, 600), "the match does not end"));
            Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_PvpVictory") || Player.IsShown("POPUP_PvpDefeat"), 30), "no result:\n" + Player.Show() + string.Join("\n", Errors));
            Assert.True(Player.IsShown("POPUP_PvpVictory"), "not won:\n" + Player.Show());

            // CompletePvpFight(WINNER): Elo against the AI deck with EloRank_1's kFactor (40), rank 2 reached for the
            // first time (its firstTimeDiamondReward, 20), one daily win of 3, one game of the newcomer's 5.
            PlayerState account = Account;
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
            var popup = (toa.PopupPvpReward)Player.FindScreen("POPUP_PvpVictory");
            Assert.True(Player.RunUntil(() => popup.mIsPopupReady, 10));
            Player.Click(Player.FindObject("POPUP_PvpVictory"), 0, 0);
            Assert.True(Player.RunUntil(() => Text("POPUP_PvpVictory", "FirstTimeBonus/Value") == "x20", 20), "no first-time rank bonus:\n" + Player.Show());
            Assert.Equal("3", Text("POPUP_PvpVictory", "RankPanel/Rank/Standard/Value"));
            for (int i = 0; i < 40 && Player.IsShown("POPUP_PvpVictory"); i++)
            {
                Player.Click(Player.FindObject("POPUP_PvpVictory"), 0, 0);
                Player.Wait(0.5f);
            }
            Assert.True(Player.RunUntil(() => Player.IsShown("SCREEN_Pvp") && !Player.IsShown("SCREEN_Loading") && !Player.IsShown("SCREEN_Battleground"), 30), "not back on the PvP screen:\n" + Player.Show());
            Assert.Equal(account.PvpStats.eloRating.ToString("0"), Text("SCREEN_Pvp", "VictoryPoints"));
            Assert.Equal("3", Text("SCREEN_Pvp", "Rank/Standard/Value"));
            // The daily reward's first slot filled, the newcomer bonus still shown.
            Transform pvp = Player.FindScreen("SCREEN_Pvp").transform;
            Assert.True(pvp.Find("DailyReward/Slot1").GetComponent<Animator>().GetBool("Filled"));
            Assert.True(pvp.Find("DailyReward/Slot2").GetComponent<Animator>().GetBool("Hole"));
            Assert.True(pvp.Find("FirstBattleReward").gameObject.activeSelf);
            Assert.Equal("x20", Text("SCREEN_Pvp", "FirstBattleReward/Reward"));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors.Distinct()));
        }

        [Fact]
        public void ACancelledSearchLeavesMatchmakingAndReturnsToThePvpScreen()
        {
            StartAtLevel3(60000);
            SearchFromTheMenu();
            Assert.True(Player.RunUntil(() => Account.Match != null && Account.Match.Queued, 20), "no search on the server");

            Player.Press("PopupMatchmaking.OnCancelPressed");
            Assert.True(Player.RunUntil(() => !Player.IsShown("POPUP_Matchmaking"), 10), "the search was not cancelled:\n" + Player.Show());
            Assert.True(Player.RunUntil(() => Player.IsShown("SCREEN_Pvp") && !Player.IsShown("SCREEN_Loading") && !Player.IsShown("SCREEN_Battleground"), 20), "not back on the PvP screen:\n" + Player.Show());
            Assert.Equal("GamePVP", HostLoop.CurrentSceneName);
            Assert.Null(Account.Match);
            Assert.Equal(0, Account.PvpStats.numberOfGamesPlayed);
            Assert.Equal(1000.0, Account.PvpStats.eloRating);
            Assert.Equal("1000", Text("SCREEN_Pvp", "VictoryPoints"));
            // A game that never ended is no win: the PvP screen offers no rate prompt.
            Assert.False(FrimaEngine.MonoSingleton<AppRating>.Instance.PlayerHasWonLastMatch);
        }

        [Fact]
        public void AMatchLeftUnfinishedIsSettledAsALossWhenThePlayerComesBack()
        {
            StartAtLevel3(500);
            SearchFromTheMenu();
            // The server finds the AI (NoOpponentFound): the match is on; the player quits before its end.
            Assert.True(Player.RunUntil(() => Account.Match != null && !Account.Match.Queued, 20), "no match on the server");
            Assert.True(Player.RunUntil(() => Text("POPUP_Matchmaking", "Opponent/Name") == Account.Match.OpponentName, 10), "no opponent shown:\n" + Player.Show());
            Player.Shutdown();

            Player.Boot();
            Assert.True(Player.RunUntil(() => Player.IsShown("SCREEN_MainMenu") && !Player.IsShown("SCREEN_Loading"), 60), "no main menu after the restart:\n" + Player.Show());
            PlayerState account = Account;
            Assert.Null(account.Match);
            Assert.Equal(1, account.PvpStats.numberOfGamesPlayed);
            Assert.Equal(1, account.PvpStats.allTimeLossCount);
            Assert.True(account.PvpStats.eloRating < 1000, "rating " + account.PvpStats.eloRating);
            string rating = account.PvpStats.eloRating.ToString("0");
            Player.Press("ScreenMainMenu.OnMultiplayerModePressed");
            Assert.True(Player.RunUntil(() => Player.IsShown("SCREEN_Pvp") && !Player.IsShown("SCREEN_Loading"), 30), "no PvP screen:\n" + Player.Show() + string.Join("\n", Errors));
            Assert.Equal(rating, Text("SCREEN_Pvp", "VictoryPoints"));
        }
    }
}

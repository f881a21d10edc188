// Test of the two-player PvP job, run from the start: player A in-process (PlayerHost), player B as a ToaPlayer process
// driven over stdin, against one server stand-in and its Photon relay. Both search; the server pairs them
// (OpponentFound), they meet in a Photon room, A concedes and B wins; both ratings change.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ToaPlayer;
using ToaServer;
using ToaServer.Game;
using UnityEngine;
using Xunit;

namespace Toa.Tests.Jobs
{
    /// <summary>
    /// Runs two players against one server: A advances only while this test steps its frames
    /// through Player, and B runs on its own as a child process. B is fed text commands through
    /// stdin, and its stdout and stderr lines collect in mOutput. Expect steps A's frames until one
    /// of B's lines confirms a screen, then empties that queue, so each command to B is sent only
    /// once B has reached the screen it needs. Accounts reads both players' server state under the
    /// game lock, and Dispose kills B if it is still running.
    /// </summary>
    [Collection("MainDriver")]
    public class PvpTwoPlayersTests : JobRun
    {
        /// <summary>
        /// The output events fire on background threads, hence the concurrent queue; Expect clears
        /// it, so each later check sees only lines printed since the last match.
        /// </summary>
        private readonly ConcurrentQueue<string> mOutput = new ConcurrentQueue<string>();
        private Process mOther;

        /// <summary>The AI would come only after a minute: the two searches meet first. A plays through the server's relay.</summary>
        public PvpTwoPlayersTests() : base(settings => settings.MatchmakingDelayMs = 60000)
        {
            // B gets the same port through TOA_PHOTON_PORT, so both players reach one relay and
            // can share a room.
            Player.Settings.PhotonPort = Server.PhotonPort;
        }

        public override void Dispose()
        {
            // Kill(true) ends B's whole process tree; skipped when B was never started or has
            // already left after "quit".
            if (mOther != null && !mOther.HasExited)
            {
                mOther.Kill(true);
            }
            base.Dispose();
        }

        [Fact]
        public void TwoPlayersMeetInAMatchOneConcedesTheOtherWinsAndBothRatingsChange()
        {
            string routing = "https://localhost:" + Server.HttpPort + "/";
            Player.Boot();
            Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_FactionSelection"), 60), "no faction selection:\n" + Player.Show());
            // Only A has booted so far, so the server holds exactly one account; B's is found
            // later as the one that is not A.
            PlayerState a = Accounts().Single();

            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "ToaPlayer.dll") + "\"")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false
            };
            // A data folder of its own makes B a separate device with its own save and account.
            start.Environment["TOA_DATA_PATH"] = Path.Combine(Folder, "b");
            start.Environment["TOA_TRUSTED_CERT"] = Server.CertificatePath;
            start.Environment["TOA_ROUTING_URL"] = routing;
            start.Environment["TOA_PHOTON_PORT"] = Server.PhotonPort.ToString();
            mOther = Process.Start(start);
            // A null line means B's output stream has closed, and it is kept as "(exit)" so the
            // log shows it.
            mOther.OutputDataReceived += (sender, e) => mOutput.Enqueue(e.Data ?? "(exit)");
            mOther.ErrorDataReceived += (sender, e) => mOutput.Enqueue("stderr: " + e.Data);
            mOther.BeginOutputReadLine();
            mOther.BeginErrorReadLine();

            // A (here) and B (the process) each skip the tutorial, go to level 3 through the cheats and search.
            Player.Press("PopupFactionSelection.OnSkipTutorial");
            // B boots in parallel; its skip command is sent only after B reports the faction
            // popup, since an earlier press would find nothing.
            Expect("POPUP_FactionSelection");
            Other("press PopupFactionSelection.OnSkipTutorial");
            Assert.True(Player.RunUntil(() => Player.IsShown("SCREEN_MainMenu") && !Player.IsShown("SCREEN_Loading"), 30), "no main menu:\n" + Player.Show());
            string[] levelUp = { "press ScreenMainMenu.OnCheatConsolePressed", "wait 1", "press CheatPaging.OnNextPressed", "press PopupCheat.OnCheat3Pressed",
                "wait 1", "press PopupCheat.OnCheat3Pressed", "wait 1", "press PopupCheat.OnBackPressed", "wait 1" };
            // Only "wait" and "press" occur here: A's wait is always one second whatever number
            // follows, and a press uses the second word as its handler name.
            foreach (string[] command in levelUp.Select(c => c.Split(' ')))
            {
                if (command[0] == "wait")
                {
                    Player.Wait(1);
                }
                else
                {
                    Player.Press(command[1]);
                }
            }
            // SCREEN_Loading is excluded so that a main menu still loading does not count as
            // ready.
            Expect("SCREEN_MainMenu", "SCREEN_Loading");
            // B's account exists on the server only once B has booted and skipped the tutorial.
            PlayerState b = Accounts().Single(p => p != a);
            Other(levelUp);
            // Each RunUntil step advances only A; B's cheats run meanwhile in its own process.
            Assert.True(Player.RunUntil(() => a.Level.level == 3 && b.Level.level == 3, 20), "not both at level 3:" + Log());
            Other("wait 1", "press ScreenMainMenu.OnMultiplayerModePressed");
            Expect("SCREEN_Pvp", "SCREEN_Loading");
            Other("press ScreenPvp.OnPlayPressed", "wait 1", "click DeckButton(Clone)");
            Expect("POPUP_Matchmaking");
            // B is now queued; with the one-minute AI delay, A's search arrives first and the
            // server pairs the two.
            Assert.True(Player.RunUntil(() => b.Match != null, 10), "B does not search");

            Player.Press("ScreenMainMenu.OnMultiplayerModePressed");
            Assert.True(Player.RunUntil(() => Player.IsShown("SCREEN_Pvp") && !Player.IsShown("SCREEN_Loading"), 30), "no PvP screen:\n" + Player.Show());
            Player.Press("ScreenPvp.OnPlayPressed");
            Assert.True(Player.RunUntil(() => Player.FindObject("DeckButton(Clone)") != null, 10), "no deck to pick:\n" + Player.Show());
            Player.Click(Player.FindObject("DeckButton(Clone)"), 0, 0);

            // Paired at once: one room, each rated against the other; each loads the other's deck and hand.
            Assert.True(Player.RunUntil(() => a.Match != null && !a.Match.Queued, 10), "no match for A");
            // A shared room name shows that the server put both players in the same match.
            Assert.Equal(a.Match.RoomName, b.Match.RoomName);
            Assert.Equal(b.Match.DeckId, a.Match.OpponentDeckId);
            Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_StartingHand") && !Player.IsShown("SCREEN_Loading"), 60), "no starting hand:\n" + Player.Show() + Log());
            Expect("POPUP_StartingHand", "SCREEN_Loading");
            Assert.False(toa.GameController.IsPlayingVersusIA);
            Assert.NotNull(toa.PunNetworkPlayer.Opponent);
            Player.Press("PopupStartingHand.OnConfirmPressed");
            Other("press PopupStartingHand.OnConfirmPressed");
            Assert.True(Player.RunUntil(() => toa.GameController.IsPlaying, 60), "not playing:\n" + Player.Show() + Log());
            // One Trainer for each side shows that both players joined the room.
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<toa.Trainer>().Length);

            Player.Press("ScreenBattleHud.OnPausePressed");
            Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_Pause"), 5));
            Player.Press("PopupPause.OnConcedePressed");
            Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_PvpDefeat"), 30), "no defeat:\n" + Player.Show() + Log());
            // A's concession must end as a victory on B's screen.
            Expect("POPUP_PvpVictory");

            // CompletePvpFight on both sides: A lost, B won, each against the other's rating (both at 1000).
            Assert.True(Player.RunUntil(() => a.Match == null && b.Match == null, 10), "a match is left on the server");
            Assert.True(a.PvpStats.eloRating < 1000 && b.PvpStats.eloRating > 1000, a.PvpStats.eloRating + " / " + b.PvpStats.eloRating);
            // Both started at 1000, so each had an expected score of 0.5; A's loss equals B's gain
            // only when both use the same factor.
            Assert.Equal(1000 - a.PvpStats.eloRating, b.PvpStats.eloRating - 1000, 6);
            Assert.Equal(1, a.PvpStats.allTimeLossCount);
            Assert.Equal(1, b.PvpStats.allTimeWinCount);
            Other("quit");
            // The wait is bounded at 20 seconds so that a B that hangs fails the test instead of
            // blocking it.
            Assert.True(mOther.WaitForExit(20000), "B does not quit");
        }

        private PlayerState[] Accounts()
        {
            // The server's threads change the player list, so it is copied to an array under its
            // lock.
            lock (Server.Game.Lock)
            {
                return Server.Game.Players.ToArray();
            }
        }

        private void Other(params string[] commands)
        {
            foreach (string command in commands)
            {
                // Each command is one line of B's input; the flush sends them all at once.
                mOther.StandardInput.WriteLine(command);
            }
            mOther.StandardInput.Flush();
        }

        /// <summary>Runs A's frames until B prints a screen list showing that screen (and not the other one).</summary>
        private void Expect(string screen, string without = null)
        {
            // B prints its shown screens on lines that start with "* screens:"; the check fails
            // after 60 seconds of A's frames.
            Assert.True(Player.RunUntil(() => mOutput.Any(l => l.StartsWith("* screens:") && l.Contains(screen) && (without == null || !l.Contains(without))), 60),
                "B shows no " + screen + ":" + Log());
            mOutput.Clear();
        }

        private string Log()
        {
            // Everything B printed since the last Expect, added to failure messages.
            return "\nB:\n" + string.Join("\n", mOutput);
        }
    }
}

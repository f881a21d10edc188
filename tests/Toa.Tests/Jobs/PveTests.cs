// Tests of the PvE job: from the main menu a player picks a pool and a deck, keeps or replaces the starting hand,
// plays the battle with the cards of the hand (mouse drags) and gets the victory rewards, or concedes and spins for
// a loot; the rules the battle rests on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FrimaEngine;
using ToaPlayer;
using ToaServer;
using ToaServer.Game;
using toa;
using UnityEngine;
using Xunit;

namespace Toa.Tests.Jobs
{
    [Collection("MainDriver")]
    public class PveTests
    {
        /// <summary>A started server and a player who skipped the tutorial and is on the main menu.</summary>
        private sealed class Run : IDisposable
        {
            private readonly string mFolder = Path.Combine(Path.GetTempPath(), "toa-pve-" + Guid.NewGuid().ToString("N"));
            private readonly string mTrusted = WWW.TrustedCertificatePath;
            private readonly string mDataPath = Application.persistentDataPath;
            private readonly string mResources = Resources.RootPath;
            private readonly Application.LogCallback mOnLog;
            public readonly List<string> Errors = new List<string>();
            public readonly ToaServer.Server Server;
            public readonly PlayerHost Player;

            public Run()
            {
                mOnLog = (message, stack, type) =>
                {
                    if (type == LogType.Error || type == LogType.Exception)
                    {
                        Errors.Add(message);
                    }
                };
                Application.logMessageReceived += mOnLog;
                Server = new ToaServer.Server(new ServerSettings { HttpPort = 0, TcpPort = 0, CertificatePath = Path.Combine(mFolder, "localhost.pem"), PlayersPath = Path.Combine(mFolder, "players") });
                Server.Start();
                Player = new PlayerHost(new PlayerSettings
                {
                    DataPath = Path.Combine(mFolder, "data"),
                    TrustedCertificatePath = Server.CertificatePath,
                    RoutingUrl = "https://localhost:" + Server.HttpPort + "/",
                    Log = "errors"
                });
                Player.Boot();
                Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_FactionSelection"), 60), "no faction selection:\n" + Player.Show());
                Player.Press("PopupFactionSelection.OnSkipTutorial");
                Assert.True(Player.RunUntil(() => Player.IsShown("SCREEN_MainMenu") && !Player.IsShown("SCREEN_Loading"), 60), "no main menu:\n" + Player.Show());
            }

            public PlayerState Account
            {
                get { return Server.Game.Players.Single(); }
            }

            public void Dispose()
            {
                Application.logMessageReceived -= mOnLog;
                Player.Shutdown();
                Server.Dispose();
                WWW.TrustedCertificatePath = mTrusted;
                Application.persistentDataPath = mDataPath;
                Resources.RootPath = mResources;
                if (Directory.Exists(mFolder))
                {
                    Directory.Delete(mFolder, true);
                }
            }

            /// <summary>Main menu -> solo -> the first pool -> play -> the first deck -> the starting hand shown.</summary>
            public void OpenBattle()
            {
                Player.Press("ScreenMainMenu.OnSoloModePressed");
                Assert.True(Player.RunUntil(() => Player.IsShown("SCREEN_Pve") && !Player.IsShown("SCREEN_Loading"), 30), "no PvE screen:\n" + Player.Show());
                Player.Wait(1.5f);
                Player.Press("ScreenPve.OnPlayPressed");
                Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_DeckSelection") && Player.FindObject("DeckButton(Clone)") != null, 10), "no deck selection:\n" + Player.Show());
                Player.Wait(1);
                Player.Click(Player.FindObject("DeckButton(Clone)"), 640, 360);
                Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_StartingHand") && !Player.IsShown("SCREEN_Loading") && HandCards().Count > 0, 60), "no starting hand:\n" + Player.Show());
            }

            /// <summary>Runs the frames as fast as they go (the battle needs no server until its end).</summary>
            public void Fast(Action action)
            {
                Player.Settings.RealTime = false;
                try
                {
                    action();
                }
                finally
                {
                    Player.Settings.RealTime = true;
                }
            }

            /// <summary>The cards the hand shows.</summary>
            public List<Card> HandCards()
            {
                var player = global::Player.CurrentPlayer;
                return player != null && player.GetComponent<Hand>() != null ? player.GetComponent<Hand>().Cards.Where(c => c != null).ToList() : new List<Card>();
            }

            public bool IsPlaying
            {
                get { return GameController.CurrentState == GameController.EGameState.Playing && !GameController.IsGameOver; }
            }

            /// <summary>
            /// Drags each card the essence pays for from the hand up onto the battleground; with none to pay for and
            /// a full tank, draws a card.
            /// </summary>
            public int PlayCards()
            {
                int played = 0;
                EssenceTank essence = global::Player.CurrentPlayer.EssenceTank;
                foreach (Card card in HandCards())
                {
                    if (!IsPlaying || !essence.CanUseEssence(card.Info.cost))
                    {
                        continue;
                    }
                    Player.Drag(card.gameObject, 640, 60, 640, 520, 6);
                    played++;
                }
                if (IsPlaying && played == 0 && essence.IsFull)
                {
                    Player.Press("ScreenBattleHud.OnDrawPressed");
                }
                return played;
            }
        }

        [Fact]
        public void APveLevelIsWonFromTheMainMenuWithItsRewards()
        {
            using (var run = new Run())
            {
                int energyBefore = run.Account.Energy.quantity;
                long softBefore = run.Account.Currency((int)ECurrency.SOFT).Quantity;
                run.OpenBattle();
                run.Player.Press("PopupStartingHand.OnConfirmPressed");
                Assert.True(run.Player.RunUntil(() => run.IsPlaying, 30), "the battle does not start:\n" + run.Player.Show());
                Assert.True(run.Player.IsShown("SCREEN_BattleHud"));
                Assert.True(energyBefore > run.Account.Energy.quantity, "no energy spent");

                int played = 0;
                run.Fast(() => run.Player.RunUntil(() =>
                {
                    played += run.PlayCards();
                    if (Time.frameCount % 150 == 0 && Environment.GetEnvironmentVariable("PVE_DIAG") != null)
                    {
                        foreach (EPlayer side in new[] { EPlayer.Player_01, EPlayer.Player_02 })
                        {
                            Console.WriteLine(Time.time.ToString("0") + " " + side + ": " + string.Join(", ", MonoSingleton<Battleground>.Instance.GetActors(side, ETagFilter.ANY, Tags.Actor).Select(a => a.name + "@" + a.transform.position.x.ToString("0.0") + " hp " + a.Health.Value.ToString("0") + " " + (a.Brain != null ? a.Brain.State.ToString() + ">" + (typeof(Brain).GetField("mCurrentTarget", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(a.Brain) as Actor)?.name + " st " + typeof(Brain).GetField("mStateMachine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(a.Brain).GetType().GetMethod("GetTopCurrentState").Invoke(typeof(Brain).GetField("mStateMachine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(a.Brain), null) : "-"))));
                        }
                    }
                    return !run.IsPlaying;
                }, 600));
                Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_PveVictory") || run.Player.IsShown("POPUP_PveDefeat"), 30), "the battle does not end:\n" + run.Player.Show());
                Assert.True(played > 0);
                Assert.True(run.Player.IsShown("POPUP_PveVictory"), "not won:\n" + run.Player.Show());
                Assert.True(run.Account.Currency((int)ECurrency.SOFT).Quantity > softBefore, "no soft currency won");
                Assert.Empty(run.Errors);
            }
        }
    }
}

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
        private sealed class Run : JobRun
        {
            public Run()
            {
                BootToMenu();
            }

            /// <summary>A request of the cheat module, as its debug menu entry sends it; then a second for the reply.</summary>
            public void Cheat(string handler)
            {
                var module = allalor.common.patterns.Singleton<com.garrarel.snowstorm.core.module.ModuleManager>.Instance.GetModule<com.garrarel.snowstorm.toa.module.cheat.CheatModule>();
                typeof(com.garrarel.snowstorm.toa.module.cheat.CheatModule).GetMethod(handler, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).Invoke(module, null);
                Player.Wait(1);
            }

            /// <summary>Main menu -> solo -> the first pool -> play -> the first deck -> the starting hand shown.</summary>
            public void OpenBattle()
            {
                Player.Press("ScreenMainMenu.OnSoloModePressed");
                StartFromPveScreen();
            }

            /// <summary>The PvE screen -> play -> the first deck -> the starting hand shown.</summary>
            public void StartFromPveScreen()
            {
                Assert.True(Player.RunUntil(() => Player.IsShown("SCREEN_Pve") && !Player.IsShown("SCREEN_Loading") && !Player.IsShown("SCREEN_Battleground"), 60), "no PvE screen:\n" + Player.Show());
                Player.Wait(1.5f);
                Player.Press("ScreenPve.OnPlayPressed");
                Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_DeckSelection") && Player.FindObject("DeckButton(Clone)") != null, 10), "no deck selection: energy " + MonoSingleton<DataManager>.Instance.GetEnergyAmount() + "\n" + Player.Show());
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

        [Fact(Skip = "Intermittent: mid-battle the FX anim pool can hand back no instance (FxManager.GetFromFxAnimPool) and the AI seeds from the clock; the battle runtime is still open (issues 10, 11).")]
        public void APveLevelIsWonFromTheMainMenuWithItsRewards()
        {
            using (var run = new Run())
            {
                int energyBefore = run.Account.Energy.quantity;
                long softBefore = run.Account.Currency((int)ECurrency.SOFT).Quantity;
                // Stronger cards (the cheat menu's "Up all cards") make the win sure against the AI's random play.
                for (int i = 0; i < 4; i++)
                {
                    run.Cheat("UpAllCards");
                }
                Assert.True(run.Account.Cards.All(c => c.Level == 5));
                run.OpenBattle();
                run.Player.Press("PopupStartingHand.OnConfirmPressed");
                Assert.True(run.Player.RunUntil(() => run.IsPlaying, 30), "the battle does not start:\n" + run.Player.Show());
                Assert.True(run.Player.IsShown("SCREEN_BattleHud"));
                Assert.Equal(energyBefore - 1, run.Account.Energy.quantity);

                int played = 0;
                run.Fast(() => run.Player.RunUntil(() =>
                {
                    played += run.PlayCards();
                    return !run.IsPlaying;
                }, 600));
                Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_PveVictory") || run.Player.IsShown("POPUP_PveDefeat"), 30), "the battle does not end:\n" + run.Player.Show());
                Assert.True(played > 0);
                Assert.True(run.Player.IsShown("POPUP_PveVictory"), "not won:\n" + run.Player.Show());
                Assert.True(run.Account.Currency((int)ECurrency.SOFT).Quantity > softBefore, "no soft currency won");
                Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors.Distinct().Take(8)));
            }
        }

        [Fact(Skip = "Intermittent: mid-battle the FX anim pool can hand back no instance (FxManager.GetFromFxAnimPool) and the AI seeds from the clock; the battle runtime is still open (issues 10, 11).")]
        public void ConcedingEndsTheLevelAsADefeatWithItsPaidLootSpin()
        {
            using (var run = new Run())
            {
                run.OpenBattle();
                run.Player.Press("PopupStartingHand.OnConfirmPressed");
                Assert.True(run.Player.RunUntil(() => run.IsPlaying, 30), "the battle does not start:\n" + run.Player.Show());

                // Fight a while (until an enemy drops a loot, at most 30 s).
                run.Fast(() => run.Player.RunUntil(() =>
                {
                    run.PlayCards();
                    return MonoSingleton<Battleground>.Instance.LootSystem.GetDroppedLoot().Count > 0 || !run.IsPlaying;
                }, 30));
                bool looted = MonoSingleton<Battleground>.Instance.LootSystem.GetDroppedLoot().Count > 0;
                Assert.True(run.IsPlaying, "the battle ended before the concession:\n" + run.Player.Show());

                // Pause and resume, then pause and concede.
                run.Player.Press("ScreenBattleHud.OnPausePressed");
                Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_Pause"), 5));
                Assert.True(GameController.mGamePaused);
                run.Player.Press("PopupPause.OnResumePressed");
                Assert.True(run.Player.RunUntil(() => !run.Player.IsShown("POPUP_Pause"), 5));
                Assert.False(GameController.mGamePaused);
                run.Player.Press("ScreenBattleHud.OnPausePressed");
                Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_Pause"), 5));
                run.Player.Press("PopupPause.OnConcedePressed");
                Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_PveDefeat"), 30), "no defeat popup:\n" + run.Player.Show());
                Assert.True(run.Account.Pve.Completed && !run.Account.Pve.Victory);

                // A tap shows the dropped loot (if any) with the cost of its spin, paid in hard currency.
                GameObject popup = run.Player.FindScreen("POPUP_PveDefeat").gameObject;
                run.Player.Wait(3);
                run.Player.Click(popup, 640, 360);
                if (looted)
                {
                    var costText = popup.transform.Find("SpinButton/Cost").GetComponent<TMPro.TextMeshProUGUI>();
                    Assert.True(run.Player.RunUntil(() => costText.text != "" && popup.transform.Find("SpinButton").GetComponent<UnityEngine.UI.Button>().interactable, 20), "no spin:\n" + run.Player.Show() + string.Join("\n", run.Errors));
                    Assert.Equal("5", costText.text);
                }
                else
                {
                    Assert.True(run.Player.RunUntil(() => run.Player.IsShown("SCREEN_Pve") && !run.Player.IsShown("SCREEN_Battleground"), 30), "not back on the PvE screen:\n" + run.Player.Show());
                }
                Assert.Equal(0, run.Account.Pve.Spins);
                Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors.Distinct().Take(8)));
            }
        }
    }
}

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
    /// <summary>
    /// Tests in this collection touch static game state (singletons, GameController), so xUnit runs
    /// them one at a time.
    /// </summary>
    [Collection("MainDriver")]
    public class PveTests
    {
        /// <summary>A started server and a player who skipped the tutorial and is on the main menu.</summary>
        private sealed class Run : JobRun
        {
            public Run()
            {
                // The base constructor has already started the server and the player; this boot
                // lands every test on the main menu.
                BootToMenu();
            }

            /// <summary>A request of the cheat module, as its debug menu entry sends it; then a second for the reply.</summary>
            public void Cheat(string handler)
            {
                var module = allalor.common.patterns.Singleton<com.garrarel.snowstorm.core.module.ModuleManager>.Instance.GetModule<com.garrarel.snowstorm.toa.module.cheat.CheatModule>();
                // Looks the handler up by name among instance methods, public or not, and calls it
                // with no arguments, as the debug menu would.
                typeof(com.garrarel.snowstorm.toa.module.cheat.CheatModule).GetMethod(handler, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).Invoke(module, null);
                // One second of frames gives the server's reply time to arrive.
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
                // Excluding the battleground matters when coming back from a battle, as the
                // concede test does; otherwise the PvE screen behind it would match too early.
                Assert.True(Player.RunUntil(() => Player.IsShown("SCREEN_Pve") && !Player.IsShown("SCREEN_Loading") && !Player.IsShown("SCREEN_Battleground"), 60), "no PvE screen:\n" + Player.Show());
                Player.Wait(1.5f);
                Player.Press("ScreenPve.OnPlayPressed");
                // The failure message shows the energy amount, since starting a level takes
                // energy; the concede test refills it before each restart.
                Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_DeckSelection") && Player.FindObject("DeckButton(Clone)") != null, 10), "no deck selection: energy " + MonoSingleton<DataManager>.Instance.GetEnergyAmount() + "\n" + Player.Show());
                Player.Wait(1);
                Player.Click(Player.FindObject("DeckButton(Clone)"), 640, 360);
                // The hand must already hold cards, because later steps read them through
                // HandCards.
                Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_StartingHand") && !Player.IsShown("SCREEN_Loading") && HandCards().Count > 0, 60), "no starting hand:\n" + Player.Show());
            }

            /// <summary>
            /// A battle started from the main menu, the AI held, the spell's pools loaded as the battle's start loads its deck's, and three
            /// stunned tanks, so that none fights or walks: an enemy where the spells land, one of the player's own beside
            /// it, an enemy far off.
            /// </summary>
            public Minion[] StunnedTanks(string spellTemplateId, EFxAnim effect)
            {
                OpenBattle();
                Player.Press("PopupStartingHand.OnConfirmPressed");
                Assert.True(Player.RunUntil(() => JobRun.IsPlaying, 30), "the battle does not start:\n" + Player.Show());
                // Builds a pool for the one spell template; the spell and effect pools are then
                // loaded and awaited, each for up to 5 seconds.
                Deck.CreatePoolFromCardType(ECardType.Spell, spellTemplateId);
                GameController.Spell.Load();
                Assert.True(Player.RunUntil(GameController.Spell.IsPoolLoaded, 5));
                GameController.MGRFx.Load();
                Assert.True(Player.RunUntil(GameController.MGRFx.IsPoolLoaded, 5));
                // Each pooled effect hides itself once its clip is made (at its Start).
                Assert.True(Player.RunUntil(() => !UnityEngine.Object.FindObjectsOfType<FxAnim>().Any(f => f.FxAnimType == effect), 5));
                // Turning this component off is what holds the AI for the rest of the test.
                UnityEngine.Object.FindObjectOfType<SelrofenPlayer>().enabled = false;
                EPlayer own = global::Player.CurrentPlayer.PlayerSide, enemy = EPlayerUtils.GetOpponent(own);
                Battleground ground = MonoSingleton<Battleground>.Instance;
                // The midpoint of the two spawn points. For example, spawns at z=-10 and z=10 give
                // z=0, between the two sides.
                Vector3 at = (ground.GetSpawnPosition(own) + ground.GetSpawnPosition(enemy)) * 0.5f;
                // Each tank is spawned at level 1, offset along x by dx from that midpoint.
                Func<EPlayer, float, Minion> spawn = (side, dx) => MonoSingleton<PoolManager>.Instance.SpawnMinion(side, at + new Vector3(dx, 0, 0), null, "TCreature_Undead_Tank_01", 1);
                // The order is fixed: an enemy at the point, an own tank 1 unit off, and an enemy
                // 8 units off. Callers index into the array by that order.
                Minion[] tanks = { spawn(enemy, 0), spawn(own, 1), spawn(enemy, 8) };
                // Waits until every spawned tank has positive health, before buffs are added.
                Assert.True(Player.RunUntil(() => tanks.All(m => m.Health.Value > 0), 5));
                foreach (Minion tank in tanks)
                {
                    // The stun keeps every tank still, so their positions and health change only
                    // through the spells under test.
                    tank.Buffs.Add(FactoryBuff.CreateStun(tank, 60));
                }
                return tanks;
            }
        }

        [Fact]
        public void APveLevelIsWonFromTheMainMenuWithItsRewards()
        {
            using (var run = new Run())
            {
                int energyBefore = run.Account.Energy.quantity;
                long softBefore = run.Account.Currency((int)ECurrency.SOFT).Quantity;
                // Stronger cards (the cheat menu's "Up all cards") make the win sure against the AI's random play.
                for (int i = 0; i < 4; i++)
                {
                    // The test expects four rounds of the cheat to bring every card to level 5, as
                    // the next assertion checks.
                    run.Cheat("UpAllCards");
                }
                Assert.True(run.Account.Cards.All(c => c.Level == 5));
                run.OpenBattle();
                run.Player.Press("PopupStartingHand.OnConfirmPressed");
                Assert.True(run.Player.RunUntil(() => JobRun.IsPlaying, 30), "the battle does not start:\n" + run.Player.Show());
                Assert.True(run.Player.IsShown("SCREEN_BattleHud"));
                // Starting the level costs exactly one energy on the server.
                Assert.Equal(energyBefore - 1, run.Account.Energy.quantity);

                int played = 0;
                // Frames run without real time. PlayCards runs on each frame and its counts are
                // summed until the battle stops, for at most 600 seconds.
                run.Fast(() => run.Player.RunUntil(() =>
                {
                    played += run.PlayCards();
                    return !JobRun.IsPlaying;
                }, 600));
                Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_PveVictory") || run.Player.IsShown("POPUP_PveDefeat"), 30), "the battle does not end:\n" + run.Player.Show());
                // At least one card was played, so the win came through the player's own play.
                Assert.True(played > 0);
                Assert.True(run.Player.IsShown("POPUP_PveVictory"), "not won:\n" + run.Player.Show());
                Assert.True(run.Account.Currency((int)ECurrency.SOFT).Quantity > softBefore, "no soft currency won");
                // On failure, shows up to 8 distinct logged errors.
                Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors.Distinct().Take(8)));
            }
        }

        [Fact]
        public void AnAreaSpellReachesOnlyTheTargetSideActorsInsideItsArea()
        {
            using (var run = new Run())
            {
                Minion[] tanks = run.StunnedTanks("TSpell_Tornado", EFxAnim.TornadoTop);
                // Names follow StunnedTanks' order: the enemy at the point, the own tank beside
                // it, and the far enemy.
                Minion inside = tanks[0], ownInside = tanks[1], outside = tanks[2];
                EPlayer own = global::Player.CurrentPlayer.PlayerSide;
                Func<float[]> health = () => tanks.Select(m => m.Health.Value).ToArray();
                // A spell counts as ended once it is gone from the active list.
                Func<Spell, bool> ended = spell => !GameController.Spell.ActiveSpells.Contains(spell);
                float[] before = health();

                MonoSingleton<CommandFacade>.Instance.PlaySpellAtLocation("TSpell_Tornado", inside.transform.position, 1, (int)own);
                // Takes the last active spell as the one just cast.
                Spell tornado = GameController.Spell.ActiveSpells.Last();
                Assert.True(run.Player.RunUntil(() => ended(tornado), 10), "the tornado does not end");
                float[] after = health();
                Assert.True(after[0] < before[0], "the enemy inside kept " + after[0]);
                // The own tank and the far enemy must keep exactly their health.
                Assert.Equal(before.Skip(1), after.Skip(1));

                // The curse is cast at the same point as the tornado, to check the same side and
                // area rule with a buff instead of damage.
                MonoSingleton<CommandFacade>.Instance.PlaySpellAtLocation("TSpell_Curse", inside.transform.position, 1, (int)own);
                Spell curse = GameController.Spell.ActiveSpells.Last();
                Func<Minion, bool> cursed = m => m.Buffs.BuffList.Any(b => b is BuffCurse);
                Assert.True(run.Player.RunUntil(() => cursed(inside), 5), "the enemy inside is not cursed");
                Assert.False(cursed(ownInside) || cursed(outside));
                Assert.True(run.Player.RunUntil(() => ended(curse), 15), "the curse does not end");
                // The curse buff must be removed when its spell ends.
                Assert.False(cursed(inside));
                Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors.Distinct().Take(8)));
            }
        }

        [Fact]
        public void ALightningBoltStrikesOnItsEffectsFrameEventThenEndsAndItsEffectGoesBackToItsPool()
        {
            using (var run = new Run())
            {
                Minion target = run.StunnedTanks("TSpell_LightningBolt", EFxAnim.LightningBolt)[0];
                var template = allalor.common.patterns.Singleton<com.garrarel.snowstorm.template.TemplateManager>.Instance.GetTemplate<com.garrarel.snowstorm.toa.module.card.component.data.SpellTemplate>("TSpell_LightningBolt");
                // The level-1 damage (statA·1² + statB·1 + statC), less the target's spell reduction.
                float damage = Mathf.Round(template.statA + template.statB + template.statC);
                // Example: statA 10, statB 20 and statC 5.4 round to 35. With a spellReduction of
                // 0.2, 35 - 7 = 28 is taken off the target's health.
                float expected = target.Health.Value - (damage - damage * target.Info.spellReduction);

                MonoSingleton<CommandFacade>.Instance.PlaySpellAtLocation("TSpell_LightningBolt", target.transform.position, 1, (int)global::Player.CurrentPlayer.PlayerSide);
                Spell bolt = GameController.Spell.ActiveSpells.Last();
                // Captured now so its state can still be checked after the spell is gone.
                FxAnim effect = bolt.GetComponentInChildren<FxAnim>();
                Assert.True(run.Player.RunUntil(() => !GameController.Spell.ActiveSpells.Contains(bolt), 10), "the bolt does not end; its effect plays '" + effect.CurrentAnimName + "'");
                // Compared to two decimal places.
                Assert.Equal(expected, target.Health.Value, 2);
                // An inactive effect object shows that it went back to its pool.
                Assert.False(effect.gameObject.activeSelf, "the effect is not back in its pool");
                Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors.Distinct().Take(8)));
            }
        }

        [Fact]
        public void AReinforcementSummonsItsTwoMinionsInFrontOfAndBehindItsCastPoint()
        {
            using (var run = new Run())
            {
                // Index 1 is the player's own tank; its position becomes the cast point.
                Minion target = run.StunnedTanks("TSpell_Reinforcement", EFxAnim.Stun)[1];
                Vector3 at = target.transform.position;
                MonoSingleton<CommandFacade>.Instance.PlaySpellAtLocation("TSpell_Reinforcement", at, 1, (int)global::Player.CurrentPlayer.PlayerSide);
                Spell reinforcement = GameController.Spell.ActiveSpells.Last();
                // The z offsets from the cast point of every minion with that actor template,
                // sorted ascending.
                float[] summoned = UnityEngine.Object.FindObjectsOfType<Minion>().Where(m => m.ActorTemplateId == "570e6099002e1f0e00000064").Select(m => m.transform.position.z - at.z).OrderBy(z => z).ToArray();
                Assert.Equal(2, summoned.Length);
                // Sorted, so the first offset is behind the cast point (-1.5) and the second is in
                // front (+1.5), within three decimals.
                Assert.Equal(-1.5f, summoned[0], 3);
                Assert.Equal(1.5f, summoned[1], 3);
                Assert.Equal(at, reinforcement.transform.position);
                Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors.Distinct().Take(8)));
            }
        }

        [Fact]
        public void ConcedingEndsTheLevelAsADefeatWithItsPaidLootSpin()
        {
            using (var run = new Run())
            {
                run.Cheat("Add1000HardCurrency");
                // Waits until the client sees the cheat's currency; hardBefore is then read from
                // the server.
                Assert.True(run.Player.RunUntil(() => MonoSingleton<DataManager>.Instance.GetCurrencyAmount(ECurrency.HARD) >= 1000, 10));
                long hardBefore = run.Account.Currency((int)ECurrency.HARD).Quantity;
                // True once the battleground has dropped any loot.
                Func<bool> looted = () => MonoSingleton<Battleground>.Instance.LootSystem.GetDroppedLoot().Count > 0;
                run.OpenBattle();
                // Fight until an enemy drops a loot: whether one can drop rests on the level's rolled loot and on the
                // minions the AI plays, so a level ended or still on at 50 s (then conceded) without one is played again.
                for (int level = 1; ; level++)
                {
                    run.Player.Press("PopupStartingHand.OnConfirmPressed");
                    Assert.True(run.Player.RunUntil(() => JobRun.IsPlaying, 30), "the battle does not start:\n" + run.Player.Show());
                    run.Fast(() => run.Player.RunUntil(() =>
                    {
                        run.PlayCards();
                        return looted() || !JobRun.IsPlaying;
                    }, 50));
                    // Leaves the loop only with loot on the ground and the battle still running,
                    // since conceding needs a running battle.
                    if (looted() && JobRun.IsPlaying)
                    {
                        break;
                    }
                    // The check fails on the tenth level, so at most ten levels are played.
                    Assert.True(level < 10, "no loot dropped in " + level + " levels");
                    // Concedes only if the level is still on; a level that ended by itself goes
                    // straight to its result popups.
                    if (JobRun.IsPlaying)
                    {
                        run.Player.Press("ScreenBattleHud.OnPausePressed");
                        Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_Pause"), 5));
                        run.Player.Press("PopupPause.OnConcedePressed");
                    }
                    // The result (a level won first, its new cards' popups over it, or lost) tapped away, back on the PvE screen.
                    string[] results = { "POPUP_CardPveReward", "POPUP_PveDefeat", "POPUP_PveVictory", "POPUP_LevelUp" };
                    Assert.True(run.Player.RunUntil(() => results.Any(run.Player.IsShown), 30), "no result:\n" + run.Player.Show());
                    // Up to 60 taps with a 0.5-second wait each, so about 30 seconds of popups at
                    // most.
                    for (int tap = 0; tap < 60 && results.Any(run.Player.IsShown); tap++)
                    {
                        run.Player.Wait(0.5f);
                        // When several popups show, the first in the array's order is tapped.
                        string shown = results.FirstOrDefault(run.Player.IsShown);
                        if (shown != null)
                        {
                            run.Player.Click(run.Player.FindObject(shown), 640, 360);
                        }
                    }
                    // Each level costs energy, so the energy is refilled before the next start.
                    run.Cheat("RefillEnergyToMax");
                    // Back at the starting hand; the next pass confirms it.
                    run.StartFromPveScreen();
                }

                // Pause and resume, then pause and concede.
                run.Player.Press("ScreenBattleHud.OnPausePressed");
                Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_Pause"), 5));
                // The static pause flag is expected to follow the pause popup.
                Assert.True(GameController.mGamePaused);
                run.Player.Press("PopupPause.OnResumePressed");
                Assert.True(run.Player.RunUntil(() => !run.Player.IsShown("POPUP_Pause"), 5));
                Assert.False(GameController.mGamePaused);
                run.Player.Press("ScreenBattleHud.OnPausePressed");
                Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_Pause"), 5));
                run.Player.Press("PopupPause.OnConcedePressed");
                Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_PveDefeat"), 30), "no defeat popup:\n" + run.Player.Show());
                // The server records the level as completed but not won.
                Assert.True(run.Account.Pve.Completed && !run.Account.Pve.Victory);

                // A tap shows the dropped loot with the cost of its spin, paid in hard currency (BuyLoot).
                GameObject popup = run.Player.FindScreen("POPUP_PveDefeat").gameObject;
                run.Player.Wait(3);
                run.Player.Click(popup, 640, 360);
                GameObject spin = popup.transform.Find("SpinButton").gameObject;
                var costText = spin.transform.Find("Cost").GetComponent<TMPro.TextMeshProUGUI>();
                // Waits for a cost to be shown and the spin button to become interactable.
                Assert.True(run.Player.RunUntil(() => costText.text != "" && spin.GetComponent<UnityEngine.UI.Button>().interactable, 20), "no spin:\n" + run.Player.Show() + string.Join("\n", run.Errors));
                Assert.Equal("5", costText.text);
                // No spin has been bought yet, so the server's spin count then goes from 0 to 1.
                Assert.Equal(0, run.Account.Pve.Spins);
                List<string> loots = run.Account.Pve.Loots.ToList();
                run.Player.Click(spin, 640, 360);
                Assert.True(run.Player.RunUntil(() => run.Account.Pve.Spins == 1, 20), "no loot bought:\n" + run.Player.Show());
                // The spin's loot is granted (a hard currency loot gives its quantity back).
                List<string> left = run.Account.Pve.Loots.ToList();
                // Removes each remaining loot from a copy of the list; the first loot that cannot
                // be removed is the bought one. Example: [A, A, B] with left [A, B] gives the
                // second A.
                var bought = ToaServer.Game.GameData.Get<com.garrarel.snowstorm.toa.module.pve.component.data.Loot>(loots.First(l => !left.Remove(l)));
                // Example: 1000 - 5 + 0 = 995 for a loot that is not hard currency. A hard
                // currency loot adds its quantity back.
                long hard = hardBefore - 5 + (bought.lootType == (int)EItemType.HARD_CURRENCY ? bought.quantity : 0);
                Assert.Equal(hard, run.Account.Currency((int)ECurrency.HARD).Quantity);
                // The client's amount must catch up with the server's within 5 seconds.
                Assert.True(run.Player.RunUntil(() => MonoSingleton<DataManager>.Instance.GetCurrencyAmount(ECurrency.HARD) == hard, 5));
                Assert.True(run.Errors.Count == 0, string.Join("\n----\n", run.Errors.Distinct().Take(8)));
            }
        }
    }
}

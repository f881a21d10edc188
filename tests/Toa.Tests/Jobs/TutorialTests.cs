// Tests of the tutorial job, from the start: a new player chooses a faction (the server builds the starter deck, the
// client rebuilds its entities, the tutorial moves on and saves its checkpoint, a restart resumes there) and plays the
// scripted first battle to its win, and a new player who skips the tutorial lands on the main menu with the tutorial
// marked done; from the checkpoint after the first battle, the steps guided by the blockers and fingers (deck edit, the
// second battle with its essence upgrade, card upgrade, gacha) to the end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using allalor.common.patterns;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.toa.module.authentication;
using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.pve.component.data;
using FrimaEngine;
using toa;
using ToaPlayer;
using ToaServer;
using ToaServer.Game;
using UnityEngine;
using Xunit;
using Step = toa.TutorialManager.ETutorialStep;

namespace Toa.Tests.Jobs
{
    [Collection("MainDriver")]
    public class TutorialTests
    {
        /// <summary>A server stand-in and a player booted against it, with the errors the game logs.</summary>
        private sealed class Run : JobRun
        {
            /// <summary>Boots the player and waits for the faction selection of a new player.</summary>
            public void BootToFactionSelection()
            {
                Player.Boot();
                Assert.True(Player.RunUntil(() => Player.IsShown("POPUP_FactionSelection"), 60), "no faction selection:\n" + Player.Show());
                Assert.Equal("Tutorial", HostLoop.CurrentSceneName);
                Assert.Equal(Step.STEP_FACTION_SELECTION, Tutorial.Step);
                Assert.True(Tutorial.IsInTutorial);
                Assert.Empty(Errors);
            }

            /// <summary>The server's state of the logged account.</summary>
            public PlayerState LoggedAccount()
            {
                var authentication = Singleton<ModuleManager>.Instance.GetModule<AuthenticationModule>();
                Assert.True(authentication != null && authentication.IsLoggedIn);
                string id = authentication.LoggedAccount.Id.ToString();
                lock (Server.Game.Lock)
                {
                    return Server.Game.Players.Single(p => p.AccountId == id);
                }
            }
        }

        private static TutorialManager Tutorial
        {
            get { return MonoSingleton<TutorialManager>.Instance; }
        }

        private static DataManager Data
        {
            get { return MonoSingleton<DataManager>.Instance; }
        }

        /// <summary>The starter deck the server stored matches the deck, cards and trainer the client rebuilt.</summary>
        private static void AssertStarterDeck(PlayerState account, EFaction faction)
        {
            Assert.Equal((int)faction, account.Player.initialFactionSelected);
            DeckState stored = Assert.Single(account.Decks);
            Assert.NotEmpty(stored.CardList);
            TrainerState trainer = account.Trainers.Single(t => t.Id == stored.TrainerId);

            var deck = Assert.Single(Data.GetAllDecks());
            Assert.Equal(stored.Id, deck.GetId().ToString());
            Assert.Equal(faction, Data.GetDeckFaction(deck));
            Assert.Equal(trainer.Id, deck.TrainerId.ToString());
            Assert.Equal(stored.CardList, deck.CardList.Select(id => id.ToString()).ToList());
            Assert.Equal(stored.CardList.Count, Data.GetCardListFromDeck(deck).Count);
            Assert.Equal(account.Cards.Select(c => c.TemplateId).OrderBy(t => t), Data.GetAllCards().Select(c => c.TCard.Id).OrderBy(t => t));
            Assert.Equal(faction, Data.GetPlayerFaction());
        }

        [Fact]
        public void NewPlayerChoosesNatureOwnsTheStarterDeckAndPlaysTheScriptedFirstBattleResumedAfterARestart()
        {
            using var run = new Run();
            run.BootToFactionSelection();
            Assert.Empty(run.LoggedAccount().Decks);
            Assert.Empty(Data.GetAllDecks());

            run.Player.Press("PopupFactionSelection.OnNatureFactionSelected");
            // SelectFaction comes back with the deck; the tutorial enters the first battle's step and saves it.
            Assert.True(run.Player.RunUntil(() => Tutorial.Step == Step.STEP_STAGE_01_ESSENCE && run.LoggedAccount().TutorialStep == 1, 20),
                "the tutorial did not move on: step " + Tutorial.Step + "\n" + run.Player.Show());
            AssertStarterDeck(run.LoggedAccount(), EFaction.Nature);
            Assert.Equal(EFaction.Nature, Tutorial.Faction);
            Assert.True(Tutorial.IsInTutorial);
            // The scripted battle of the chosen faction starts loading.
            Assert.True(run.Player.RunUntil(() => GameController.CurrentState == GameController.EGameState.Loading, 10));
            Assert.Equal(Data.GetAllDecks()[0].GetId(), GetSelectedDeck());

            // Once the hand is dealt the battle pauses on the essence bubble.
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_TutorialBattle"), 30), "no tutorial bubble:\n" + run.Player.Show());
            Assert.True(run.Player.IsShown("SCREEN_BattleHud"));
            Assert.Equal(Step.STEP_STAGE_01_ESSENCE, Tutorial.Step);
            Assert.True(GameController.mGamePaused);

            // A restart resumes at the saved step, the faction restored from the account: no faction selection.
            run.Player.Shutdown();
            run.Errors.Clear();
            run.Player.Boot();
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_TutorialBattle"), 60), "no resume at the first battle:\n" + run.Player.Show());
            Assert.Equal("Tutorial", HostLoop.CurrentSceneName);
            Assert.False(run.Player.IsShown("POPUP_FactionSelection"));
            Assert.Equal(Step.STEP_STAGE_01_ESSENCE, Tutorial.Step);
            Assert.Equal(EFaction.Nature, Tutorial.Faction);
            Assert.True(Tutorial.IsInTutorial);
            AssertStarterDeck(run.LoggedAccount(), EFaction.Nature);

            // The scripted first battle: reading the bubble moves on to playing a card; the card played resumes the
            // battle against the AI.
            run.Player.Wait(1);
            Assert.NotNull(run.Player.FindObject("POPUP_TutorialBattle/Bubbles/CARD_COST_ESSENCE"));
            Assert.Null(run.Player.FindObject("POPUP_TutorialBattle/Bubbles/USE_YOUR_ESSENCE"));
            run.Player.Press("TutorialBubbleManager.OnBubblePressed");
            Assert.Equal(Step.STEP_STAGE_01_PLAY_CARD, Tutorial.Step);
            Assert.True(run.Player.RunUntil(() => !run.Player.IsShown("POPUP_TutorialBattle"), 2));
            Assert.True(GameController.mGamePaused);
            run.Player.Drag(JobRun.HandCards().First(c => (ECardType)c.Info.cardType == ECardType.Creature).gameObject, 640, 60, 640, 520);
            Assert.True(run.Player.RunUntil(() => Tutorial.Step == Step.STEP_STAGE_01_IN_GAME, 2), "the card was not played: " + Tutorial.Step);
            Assert.True(run.Player.RunUntil(() => !GameController.mGamePaused, 2), "the battle did not resume");
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<Minion>());
            Assert.Equal(3, JobRun.HandCards().Count);
            Assert.Equal(1, run.LoggedAccount().TutorialStep);

            // The battle to its win (a draw where the finger shows once the hand is empty), its reward tapped through (the
            // card won, new to the player, turned over in its own popup): the checkpoint after the first battle is saved,
            // with its xp; the main menu guides to the deck edit.
            Assert.True(PlayBattle(run) > 0, "no card drawn");
            Assert.Equal((false, 1), TapThroughVictory(run));
            AssertStep(run, Step.STEP_INVENTORY, (int)Step.STEP_INVENTORY);
            Assert.Equal(GameData.Get<PveCombat>("PveCombat_Tutorial_Nature_1").experience, run.LoggedAccount().Level.xp);
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("SCREEN_MainMenu") && Finger("TutorialTap") != null, 30), "no main menu with its finger:\n" + run.Player.Show());
            Assert.Empty(run.Errors);
        }

        /// <summary>
        /// Plays the battle to its end, the frames run as fast as they go: each card the essence pays for dragged from
        /// the hand onto the battleground; with none and a full tank, a draw. Returns the draws.
        /// </summary>
        private static int PlayBattle(Run run)
        {
            int draws = 0;
            run.Fast(() => Assert.True(run.Player.RunUntil(() =>
            {
                EssenceTank essence = global::Player.CurrentPlayer.EssenceTank;
                List<Card> payable = JobRun.HandCards().Where(c => essence.CanUseEssence(c.Info.cost)).ToList();
                payable.ForEach(c => run.Player.Drag(c.gameObject, 640, 60, 640, 520, 6));
                if (payable.Count == 0 && essence.IsFull && !GameController.IsGameOver)
                {
                    Assert.Equal(Tutorial.Step == Step.STEP_STAGE_01_IN_GAME, Finger("TutorialTap") != null && Finger("TutorialTap").transform.parent.name == "DrawButton");
                    run.Player.Click(run.Player.FindObject("SCREEN_BattleHud/DrawButton"), 1200, 60);
                    draws++;
                }
                return GameController.IsGameOver;
            }, 600), "the battle did not end:\n" + run.Player.Show()));
            return draws;
        }

        /// <summary>
        /// The victory popup (the battle won) tapped through to its end, each new card's popup over it tapped away; whether a
        /// level-up popup over it was closed, and the new cards' popups.
        /// </summary>
        private static (bool LevelUp, int NewCards) TapThroughVictory(Run run)
        {
            bool levelUp = false;
            int newCards = 0;
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_PveVictory"), 10), "not won:\n" + run.Player.Show());
            for (int taps = 0; taps < 40 && run.Player.IsShown("POPUP_PveVictory"); taps++)
            {
                run.Player.Wait(1);
                if (run.Player.IsShown("POPUP_LevelUp"))
                {
                    run.Player.Press("PopupLevelUp.OnPopupClosed");
                    levelUp = true;
                }
                else if (run.Player.IsShown("POPUP_CardPveReward"))
                {
                    run.Player.Click(run.Player.FindScreen("POPUP_CardPveReward").gameObject, 640, 360);
                    newCards++;
                }
                else
                {
                    run.Player.Click(run.Player.FindScreen("POPUP_PveVictory").gameObject, 640, 360);
                }
            }
            Assert.False(run.Player.IsShown("POPUP_PveVictory"), "the victory popup stays:\n" + run.Player.Show());
            return (levelUp, newCards);
        }

        [Fact]
        public void NewPlayerWhoSkipsGetsTheUndeadDeckAndLandsOnTheMainMenuAlsoAfterARestart()
        {
            using var run = new Run();
            run.BootToFactionSelection();

            run.Player.Press("PopupFactionSelection.OnSkipTutorial");
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("SCREEN_MainMenu"), 30), "no main menu:\n" + run.Player.Show());
            Assert.Equal("Menu", HostLoop.CurrentSceneName);
            Assert.False(run.Player.IsShown("POPUP_FactionSelection"));
            Assert.True(run.Player.RunUntil(() => run.LoggedAccount().TutorialStep == (int)Step.STEP_DONE, 10));
            Assert.Equal((int)Step.STEP_DONE, run.LoggedAccount().Player.tutorialProgression);
            Assert.Equal((int)Step.STEP_DONE, Data.GetTutorialStep());
            Assert.Equal(Step.STEP_DONE, Tutorial.Step);
            Assert.False(Tutorial.IsInTutorial);
            AssertStarterDeck(run.LoggedAccount(), EFaction.Undead);
            Assert.Empty(run.Errors);

            // The tutorial stays done: a restart goes straight to the main menu.
            run.Player.Shutdown();
            run.Player.Boot();
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("SCREEN_MainMenu"), 60), "no main menu after the restart:\n" + run.Player.Show());
            Assert.Equal("Menu", HostLoop.CurrentSceneName);
            Assert.False(Tutorial.IsInTutorial);
            Assert.Single(run.LoggedAccount().Decks);
            Assert.Empty(run.Errors);
        }

        /// <summary>
        /// The menu checkpoints saved after the deck edit and after the upgrade: a restart
        /// lands on the main menu with the step's blocker over it and the tap finger on the one button to press, and
        /// pressing it moves the tutorial on.
        /// </summary>
        [Theory]
        [InlineData(Step.STEP_PVE, "PveTutorialBlocker", "SoloButton", "ScreenMainMenu.OnSoloModePressed", Step.STEP_PVE_PLAY)]
        [InlineData(Step.STEP_GACHA, "GachaTutorialBlocker", "GachaButton", "ScreenMainMenu.OnGachaPressed", Step.STEP_GACHA_DRAW)]
        public void ARestartAtAMenuCheckpointGuidesToItsButton(Step saved, string blocker, string button, string press, Step next)
        {
            using var run = new Run();
            run.BootToFactionSelection();
            run.Player.Press("PopupFactionSelection.OnNatureFactionSelected");
            Assert.True(run.Player.RunUntil(() => run.LoggedAccount().TutorialStep == 1, 20));
            RestartAt(run, saved, 0);
            Assert.Equal("Menu", HostLoop.CurrentSceneName);
            Assert.Equal(saved, Tutorial.Step);
            Assert.True(Tutorial.IsInTutorial);
            Assert.Equal(EFaction.Nature, Tutorial.Faction);
            Assert.True(Tutorial.IsTapFingerEnabled);
            GameObject menu = run.Player.FindScreen("SCREEN_MainMenu").gameObject;
            Assert.True(menu.transform.Find(blocker + "/Blocker").gameObject.activeInHierarchy);
            // The button is lifted above the blocker, the finger on it.
            GameObject lifted = menu.transform.Find(blocker + "/DisplayParent/" + button).gameObject;
            Assert.Equal(lifted.transform, GameObject.Find("TutorialTap(Clone)").transform.parent);
            Assert.Empty(run.Errors);

            run.Player.Press(press);
            Assert.Equal(next, Tutorial.Step);
        }

        /// <summary>
        /// A restart at a checkpoint saved on the way (the first battle's is reached by the first test): the server keeps
        /// that step and the xp the wins gave; the player lands on the main menu with the step's tap finger shown.
        /// </summary>
        private static void RestartAt(Run run, Step saved, long xp)
        {
            PlayerState account = run.LoggedAccount();
            // Before the shutdown: the in-process server reads its level table from the templates the player loaded.
            lock (run.Server.Game.Lock)
            {
                account.TutorialStep = (int)saved;
                account.Player.tutorialProgression = (int)saved;
                Rules.AddXp(account, xp);
            }
            run.Player.Shutdown();
            run.Errors.Clear();
            run.Player.Boot();
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("SCREEN_MainMenu") && Finger("TutorialTap") != null, 60), "no main menu with its finger at " + saved + ":\n" + run.Player.Show());
        }

        /// <summary>The shown finger of that prefab (tap, card or thumb drag), or null.</summary>
        private static GameObject Finger(string prefab)
        {
            GameObject finger = GameObject.Find(prefab + "(Clone)");
            return finger != null && finger.activeInHierarchy ? finger : null;
        }

        /// <summary>A tap where the tap finger points (on the object it is put on), once it shows.</summary>
        private static void TapFinger(Run run, float x, float y)
        {
            Assert.True(run.Player.RunUntil(() => Finger("TutorialTap") != null, 10), "no tap finger at " + Tutorial.Step + ":\n" + run.Player.Show());
            run.Player.Click(Finger("TutorialTap").transform.parent.gameObject, x, y);
        }

        /// <summary>The screen shown (its loading over) at that step.</summary>
        private static void AwaitScreen(Run run, string screen, Step step)
        {
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown(screen) && !run.Player.IsShown("SCREEN_Loading") && Tutorial.Step == step, 30),
                "no " + screen + " at " + step + " (" + Tutorial.Step + "):\n" + run.Player.Show() + string.Join("\n", run.Errors));
            run.Player.Wait(1);
        }

        private static void AssertStep(Run run, Step step, int saved)
        {
            Assert.True(run.Player.RunUntil(() => Tutorial.Step == step && run.LoggedAccount().TutorialStep == saved, 10),
                "step " + Tutorial.Step + " (saved " + run.LoggedAccount().TutorialStep + "), not " + step + " (saved " + saved + "):\n" + run.Player.Show() + string.Join("\n", run.Errors));
        }

        /// <summary>
        /// From the checkpoint the first battle's win saves, each step done where its finger points: the deck edit (saves
        /// STEP_PVE), the second stage with its essence upgrade to its win (saves STEP_UPGRADE_INVENTORY), the card upgrade
        /// (saves STEP_GACHA) and the free trainer pack (STEP_GACHA_DRAW, then STEP_DONE).
        /// </summary>
        [Fact]
        public void FromTheFirstBattlesCheckpointTheDeckEditSecondBattleUpgradeAndGachaAreGuidedToTheEnd()
        {
            using var run = new Run();
            run.BootToFactionSelection();
            run.Player.Press("PopupFactionSelection.OnNatureFactionSelected");
            Assert.True(run.Player.RunUntil(() => run.LoggedAccount().TutorialStep == 1, 20));
            // The first battle's win saves STEP_INVENTORY and gives its xp.
            RestartAt(run, Step.STEP_INVENTORY, GameData.Get<PveCombat>("PveCombat_Tutorial_Nature_1").experience);

            // The deck edit: the deck, a card of it dragged out, a card of the collection dragged in, confirmed, back.
            TapFinger(run, 640, 360);
            AwaitScreen(run, "SCREEN_Inventory", Step.STEP_INVENTORY_SELECT_DECK);
            Assert.True(run.Player.IsShown("POPUP_TutorialBattle"));
            TapFinger(run, 600, 600);
            AssertStep(run, Step.STEP_INVENTORY_DRAG_THUMB, 4);
            Assert.True(run.Player.RunUntil(() => Finger("TutorialDragThumb") != null, 5), "no thumb finger");
            run.Player.Drag(Finger("TutorialDragThumb").transform.parent.gameObject, 1100, 330, 600, 330);
            AssertStep(run, Step.STEP_INVENTORY_DRAG_CARD, 4);
            Assert.Equal(19, Data.GetAllDecks()[0].CardList.Count);
            run.Player.Drag(Finger("TutorialDragCard").transform.parent.gameObject, 150, 500, 1100, 360);
            AssertStep(run, Step.STEP_INVENTORY_CONFIRM, 4);
            Assert.Equal(20, Data.GetAllDecks()[0].CardList.Count);
            TapFinger(run, 40, 680);
            AssertStep(run, Step.STEP_INVENTORY_BACK, (int)Step.STEP_PVE);
            Assert.Equal(Data.GetAllDecks()[0].CardList.Select(id => id.ToString()), run.LoggedAccount().Decks[0].CardList);
            TapFinger(run, 40, 680);

            // The second stage: the solo mode, the tutorial pool, the deck; its battle starts on the starting hand.
            AwaitScreen(run, "SCREEN_MainMenu", Step.STEP_PVE);
            TapFinger(run, 640, 360);
            AwaitScreen(run, "SCREEN_Pve", Step.STEP_PVE_PLAY);
            Assert.NotNull(Finger("TutorialTap").transform.parent.GetComponent<DifficultyButton>());
            TapFinger(run, 640, 360);
            run.Player.Press("ScreenPve.OnPlayPressed");
            AssertStep(run, Step.STEP_PVE_CHOOSE_DECK, (int)Step.STEP_PVE);
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_DeckSelection") && Finger("TutorialTap") != null && Finger("TutorialTap").transform.parent.GetComponent<DeckUI>() != null, 10), "no deck to tap:\n" + run.Player.Show());
            TapFinger(run, 640, 360);
            AssertStep(run, Step.STEP_STAGE_02_REPLACE, (int)Step.STEP_PVE);
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("POPUP_StartingHand") && run.Player.IsShown("POPUP_TutorialBattle"), 30), "no starting hand:\n" + run.Player.Show());
            Assert.Equal("Tutorial", HostLoop.CurrentSceneName);
            Assert.Empty(run.Errors);

            // A card of the starting hand marked for replacement, the hand confirmed through its button lifted above the
            // popup's blocker: the battle waits on the essence bubble.
            Assert.True(run.Player.RunUntil(() => run.Player.FindObject("POPUP_StartingHand/ConfirmButton") != null && UnityEngine.Object.FindObjectsOfType<Card>().Count(c => c.isActiveAndEnabled) == 4, 10), "no starting hand");
            run.Player.Wait(1.5f);
            run.Player.Click(run.Player.FindObject("Card(Clone)#2"), 640, 360);
            AssertStep(run, Step.STEP_STAGE_02_CONFIRM, (int)Step.STEP_PVE);
            run.Player.Click(run.Player.FindObject("POPUP_StartingHand/TutorialBlocker/DisplayParent/ConfirmButton"), 640, 40);
            AssertStep(run, Step.STEP_STAGE_02_ESSENCE, (int)Step.STEP_PVE);
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("SCREEN_BattleHud") && run.Player.FindObject("POPUP_TutorialBattle/Bubbles/USE_YOUR_ESSENCE") != null, 10), "no essence bubble:\n" + run.Player.Show());
            Assert.Empty(run.Errors);

            // The bubble read, the tank is lifted above the HUD's blocker with the finger on it; a tap upgrades it and
            // the AI begins.
            run.Player.Wait(1);
            run.Player.Press("TutorialBubbleManager.OnBubblePressed");
            GameObject hud = run.Player.FindScreen("SCREEN_BattleHud").gameObject;
            Assert.True(hud.transform.Find("UpgradeEssenceTutorialBlocker/Blocker").gameObject.activeInHierarchy);
            Assert.Equal(hud.transform.Find("UpgradeEssenceTutorialBlocker/DisplayParent/Tank"), Finger("TutorialTap").transform.parent);
            TapFinger(run, 1180, 80);
            AssertStep(run, Step.STEP_STAGE_02_IN_GAME, (int)Step.STEP_PVE);
            Assert.Equal(2, global::Player.CurrentPlayer.EssenceTank.Level);
            Assert.False(hud.transform.Find("UpgradeEssenceTutorialBlocker/Blocker").gameObject.activeInHierarchy);
            Assert.True(run.Player.RunUntil(() => !run.Player.IsShown("POPUP_TutorialBattle") && Finger("TutorialTap") == null, 2), "the essence hint stays");

            // The battle to its win and its reward (a level up): the checkpoint 18 saved; the PvE screen guides back.
            run.Fast(() => Assert.True(run.Player.RunUntil(() =>
            {
                run.PlayCards();
                return GameController.IsGameOver;
            }, 600), "the battle did not end"));
            Assert.True(TapThroughVictory(run).LevelUp, "no level-up popup");
            AwaitScreen(run, "SCREEN_Pve", Step.STEP_STAGE_02_BACK);
            Assert.Equal((int)Step.STEP_UPGRADE_INVENTORY, run.LoggedAccount().TutorialStep);
            Assert.Equal(2, run.LoggedAccount().Level.level);
            TapFinger(run, 40, 680);
            AwaitScreen(run, "SCREEN_MainMenu", Step.STEP_UPGRADE_INVENTORY);
            Assert.Equal(2, Data.GetPlayerLevel().Level);
            Assert.Empty(run.Errors);
            TapFinger(run, 640, 360);
            AwaitScreen(run, "SCREEN_Inventory", Step.STEP_UPGRADE_CARD);
            TapFinger(run, 150, 500);
            AssertStep(run, Step.STEP_UPGRADE_TRAIN, (int)Step.STEP_UPGRADE_INVENTORY);
            CCard card = run.Player.FindScreen("POPUP_CardTrain").GetComponent<PopupCardTrain>().CardInfo.mCCard;
            Assert.True(run.Player.RunUntil(() => run.Player.FindObject("ActionButton").GetComponent<ButtonIgloo>().interactable, 10), "no train button");
            TapFinger(run, 640, 100);
            AssertStep(run, Step.STEP_UPGRADE_BACK, (int)Step.STEP_GACHA);
            Assert.Equal(2, card.Level);
            Assert.True(run.Player.RunUntil(() => !run.Player.IsShown("POPUP_CardTrain"), 10), "the train popup stays");
            TapFinger(run, 40, 680);

            // The gacha: the free trainer pack, its rewards to the last; the tutorial ends.
            AwaitScreen(run, "SCREEN_MainMenu", Step.STEP_GACHA);
            TapFinger(run, 640, 360);
            AwaitScreen(run, "SCREEN_Gacha", Step.STEP_GACHA_DRAW);
            Assert.Equal("TutorialAnchorHand", Finger("TutorialTap").transform.parent.name);
            run.Player.Click(run.Player.FindObject("TrainerPack/FreeButton"), 640, 360);
            AssertStep(run, Step.STEP_GACHA_DRAW, (int)Step.STEP_GACHA_DRAW);
            for (int taps = 0; taps < 40 && Tutorial.Step != Step.STEP_DONE; taps++)
            {
                Assert.True(run.Player.RunUntil(() => Tutorial.Step == Step.STEP_DONE || UnityEngine.Object.FindObjectsOfType<GachaRewardBox>().Any(b => b.isActiveAndEnabled && b.IsReady), 20), "the box never got ready:\n" + run.Player.Show());
                if (Tutorial.Step != Step.STEP_DONE)
                {
                    run.Player.Press("PopupGachaReward.OnPressRewardBox");
                }
            }
            AssertStep(run, Step.STEP_DONE, (int)Step.STEP_DONE);
            Assert.False(Tutorial.IsInTutorial);
            Assert.Empty(run.Errors);
        }

        private static com.garrarel.entitysystem.entity.EntityId GetSelectedDeck()
        {
            var controller = UnityEngine.Object.FindObjectsOfType<TutorialGameController>().Single();
            return (com.garrarel.entitysystem.entity.EntityId)typeof(GameController)
                .GetField("mSelectedDeck", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(controller);
        }
    }
}

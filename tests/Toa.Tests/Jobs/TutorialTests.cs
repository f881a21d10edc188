// Tests of the tutorial job, from the start: a new player chooses a faction (the server builds the starter deck, the
// client rebuilds its entities, the tutorial moves on and saves its checkpoint, a restart resumes there), and a new
// player who skips the tutorial lands on the main menu with the tutorial marked done.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using allalor.common.patterns;
using com.garrarel.snowstorm.core.module;
using com.garrarel.snowstorm.toa.module.authentication;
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
            run.Player.Drag(HandCards().First(c => (ECardType)c.Info.cardType == ECardType.Creature).gameObject, 640, 60, 640, 520);
            Assert.True(run.Player.RunUntil(() => Tutorial.Step == Step.STEP_STAGE_01_IN_GAME, 2), "the card was not played: " + Tutorial.Step);
            Assert.True(run.Player.RunUntil(() => !GameController.mGamePaused, 2), "the battle did not resume");
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<Minion>());
            Assert.Equal(3, HandCards().Count);
            Assert.Equal(1, run.LoggedAccount().TutorialStep);
        }

        /// <summary>The cards of the player's hand.</summary>
        private static List<Card> HandCards()
        {
            var hand = global::Player.CurrentPlayer != null ? global::Player.CurrentPlayer.GetComponent<Hand>() : null;
            return hand != null ? hand.Cards.Where(c => c != null).ToList() : new List<Card>();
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
        /// The menu checkpoints (saved after the first battle's win, after the deck edit, after the upgrade): a restart
        /// lands on the main menu with the step's blocker over it and the tap finger on the one button to press, and
        /// pressing it moves the tutorial on.
        /// </summary>
        [Theory]
        [InlineData(Step.STEP_INVENTORY, "InventoryTutorialBlocker", "InventoryButton", "ScreenMainMenu.OnInventoryPressed", Step.STEP_INVENTORY_SELECT_DECK)]
        [InlineData(Step.STEP_PVE, "PveTutorialBlocker", "SoloButton", "ScreenMainMenu.OnSoloModePressed", Step.STEP_PVE_PLAY)]
        [InlineData(Step.STEP_GACHA, "GachaTutorialBlocker", "GachaButton", "ScreenMainMenu.OnGachaPressed", Step.STEP_GACHA_DRAW)]
        public void ARestartAtAMenuCheckpointGuidesToItsButton(Step saved, string blocker, string button, string press, Step next)
        {
            using var run = new Run();
            run.BootToFactionSelection();
            run.Player.Press("PopupFactionSelection.OnNatureFactionSelected");
            Assert.True(run.Player.RunUntil(() => run.LoggedAccount().TutorialStep == 1, 20));
            PlayerState account = run.LoggedAccount();
            run.Player.Shutdown();
            // The checkpoint the earlier steps save (the battles and the inventory are other jobs).
            lock (run.Server.Game.Lock)
            {
                account.TutorialStep = (int)saved;
                account.Player.tutorialProgression = (int)saved;
            }

            run.Errors.Clear();
            run.Player.Boot();
            Assert.True(run.Player.RunUntil(() => run.Player.IsShown("SCREEN_MainMenu"), 60), "no main menu at " + saved + ":\n" + run.Player.Show());
            Assert.True(run.Player.RunUntil(() => GameObject.Find("TutorialTap(Clone)") != null, 5), "no tap finger:\n" + run.Player.Show());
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

        private static com.garrarel.entitysystem.entity.EntityId GetSelectedDeck()
        {
            var controller = UnityEngine.Object.FindObjectsOfType<TutorialGameController>().Single();
            return (com.garrarel.entitysystem.entity.EntityId)typeof(GameController)
                .GetField("mSelectedDeck", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(controller);
        }
    }
}

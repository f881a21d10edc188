// Tests of the collection job: from the start, the player builds and saves a deck, trains a card and sells one in the
// inventory and sell screens, against the server stand-in; then the rules they rest on (deck size, currency).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.garrarel.snowstorm.toa.module.card.component;
using FrimaEngine;
using toa;
using ToaPlayer;
using ToaServer;
using ToaServer.Game;
using UnityEngine;
using Xunit;

namespace Toa.Tests.Jobs
{
    [Collection("MainDriver")]
    public class CollectionTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "toa-collection-" + Guid.NewGuid().ToString("N"));
        private readonly string mTrusted = WWW.TrustedCertificatePath;
        private readonly string mDataPath = Application.persistentDataPath;
        private readonly string mResources = Resources.RootPath;
        private readonly List<string> mErrors = new List<string>();
        private readonly ToaServer.Server mServer;
        private readonly PlayerHost mPlayer;

        public CollectionTests()
        {
            Application.logMessageReceived += OnLog;
            mServer = new ToaServer.Server(new ServerSettings { HttpPort = 0, TcpPort = 0, CertificatePath = Path.Combine(mFolder, "localhost.pem"), PlayersPath = Path.Combine(mFolder, "players") });
            mServer.Start();
            mPlayer = new PlayerHost(new PlayerSettings
            {
                DataPath = Path.Combine(mFolder, "data"),
                TrustedCertificatePath = mServer.CertificatePath,
                RoutingUrl = "https://localhost:" + mServer.HttpPort + "/",
                Log = "errors"
            });
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            mPlayer.Shutdown();
            mServer.Dispose();
            WWW.TrustedCertificatePath = mTrusted;
            Application.persistentDataPath = mDataPath;
            Resources.RootPath = mResources;
            if (Directory.Exists(mFolder))
            {
                Directory.Delete(mFolder, true);
            }
        }

        private void OnLog(string message, string stack, LogType type)
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                mErrors.Add(message + "\n" + stack);
            }
        }

        // ---- the player's steps ----------------------------------------------------------------

        private void Until(Func<bool> condition, string what, float seconds = 30)
        {
            Assert.True(mPlayer.RunUntil(condition, seconds), what + ":\n" + mPlayer.Show());
        }

        /// <summary>A new player's start, the tutorial skipped: the main menu.</summary>
        private void StartNewPlayer()
        {
            mPlayer.Boot();
            Until(() => mPlayer.IsShown("POPUP_FactionSelection"), "no faction selection", 60);
            mPlayer.Press("PopupFactionSelection.OnSkipTutorial");
            WaitForMenu();
        }

        private void Restart()
        {
            mPlayer.Shutdown();
            mPlayer.Boot();
            WaitForMenu();
        }

        private void WaitForMenu()
        {
            Until(() => mPlayer.IsShown("SCREEN_MainMenu") && !mPlayer.IsShown("SCREEN_Loading"), "no main menu", 60);
        }

        /// <summary>
        /// A new player is level 1: one deck, and cards at the level cap. The account is raised to level 2 on the
        /// server and the player comes back.
        /// </summary>
        private void ComeBackAtLevelTwo()
        {
            Store(p => p.Level.level = 2);
            Restart();
            Assert.Equal(2, DataManager.Instance.GetPlayerLevel().Level);
        }

        private void ChangeScene(string press, string screen)
        {
            mPlayer.Press(press);
            Until(() => mPlayer.IsShown(screen) && !mPlayer.IsShown("SCREEN_Loading"), "no " + screen);
        }

        private void OpenInventory()
        {
            ChangeScene("ScreenMainMenu.OnInventoryPressed", "SCREEN_Inventory");
        }

        private static List<DeckUI> DeckButtons()
        {
            return UnityEngine.Object.FindObjectsOfType<DeckUI>().Where(d => d.isActiveAndEnabled).ToList();
        }

        private DeckBuilder Builder
        {
            get { return UnityEngine.Object.FindObjectOfType<DeckBuilder>(); }
        }

        /// <summary>A tap on a deck of the list (or on its create entry) opens it.</summary>
        private void Tap(DeckUI deck)
        {
            mPlayer.Click(deck.gameObject, 600, 600);
        }

        /// <summary>A card dragged from a stack of the page onto the deck's list.</summary>
        private void DragFromStack(int stack)
        {
            mPlayer.Drag(mPlayer.FindObject("Stacks/Stack" + stack), 150, 500, 1100, 360);
        }

        /// <summary>The deck's first card dragged out of its list, back to the collection.</summary>
        private void DragOutOfDeck()
        {
            mPlayer.Drag(mPlayer.FindObject("CardsContainer/Scroll/Content/CardUI(Clone)"), 1100, 330, 600, 330);
        }

        /// <summary>The text prompt, once its caption and buttons are set (a frame after it shows).</summary>
        private void WaitForPrompt(string what)
        {
            Until(() => mPlayer.IsShown("POPUP_TextPrompt") && mPlayer.FindObject("POPUP_TextPrompt/Panel/Caption").GetComponent<TMPro.TextMeshProUGUI>().text != "", what);
        }

        private void OpenStack(int stack, string popup)
        {
            mPlayer.Click(mPlayer.FindObject("Stacks/Stack" + stack), 150, 500);
            Until(() => mPlayer.IsShown(popup), "no " + popup);
        }

        // ---- the server's state ---------------------------------------------------------------

        private T Stored<T>(Func<PlayerState, T> read)
        {
            lock (mServer.Game.Lock)
            {
                return read(mServer.Game.Players.Single());
            }
        }

        private void Store(Action<PlayerState> change)
        {
            lock (mServer.Game.Lock)
            {
                PlayerState player = mServer.Game.Players.Single();
                change(player);
                mServer.Game.Save(player);
            }
        }

        private static long Currency(PlayerState player, ECurrency currency)
        {
            return player.Currencies.Single(c => c.Type == (int)currency).Quantity;
        }

        // ---- the job --------------------------------------------------------------------------------

        [Fact]
        public void ADeckBuiltAndSavedFromTheStartIsReadBackAfterARestart()
        {
            StartNewPlayer();
            ComeBackAtLevelTwo();
            OpenInventory();
            Until(() => DeckButtons().Count == 2, "no starter deck and create entry");
            Assert.Equal("1/2", mPlayer.FindObject("DecksContainer/Count").GetComponent<TMPro.TextMeshProUGUI>().text);

            // The create entry asks for a trainer; the owned one is preselected.
            Tap(DeckButtons().Single(d => d.IsCreateADeck));
            Until(() => mPlayer.IsShown("POPUP_TrainerSelection") && mPlayer.FindObject("SelectPanel/SelectButton") != null, "no trainer to select");
            mPlayer.Press("PopupTrainerSelection.OnSelectButtonPressed");
            Until(() => !mPlayer.IsShown("POPUP_TrainerSelection") && Builder.IsInEditingMode(), "no deck being built");
            DeckUI deck = Builder.SelectedDeck;
            Assert.Equal(EFaction.Undead, deck.Faction);

            DragFromStack(0);
            DragFromStack(1);
            DragFromStack(2);
            Assert.Equal(3, deck.NumberOfCardsInDeck);
            Assert.Equal("3/20", mPlayer.FindObject("CardsContainer/Count").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Equal("TRAINER/UNDEAD_01/NAME 1", mPlayer.FindObject("CardsContainer/DeckName").GetComponent<UnityEngine.UI.InputField>().text);
            const string name = "Three undead";
            mPlayer.Type("DeckName", name);

            // Leaving an incomplete deck asks first; Quit saves it (CreateDeck).
            mPlayer.Press("ScreenInventory.OnBackPressed");
            WaitForPrompt("no leave prompt");
            mPlayer.Press("PopupTextPrompt.OnClickConfirm");
            Until(() => Stored(p => p.Decks.Count) == 2, "no deck created on the server");
            Assert.False(Builder.IsInEditingMode());
            var stored = Stored(p => p.Decks.Single(d => d.Name == name));
            Assert.Equal(3, stored.CardList.Count);
            Assert.Equal(Stored(p => p.Trainers.Single(t => t.TemplateId == "Trainer_Undead_01").Id), stored.TrainerId);

            Restart();
            OpenInventory();
            Until(() => DeckButtons().Count(d => !d.IsCreateADeck) == 2, "the decks not read back");
            DeckUI readBack = DeckButtons().Single(d => d.DeckName == name);
            Assert.Equal(3, readBack.NumberOfCardsInDeck);
            Assert.Equal(stored.CardList.OrderBy(id => id), readBack.CardList.Select(c => c.GetId().ToString()).OrderBy(id => id));

            // Deleted (confirmed), it leaves the server and its cards' deck lists.
            mPlayer.Click(readBack.transform.Find("DeleteHolder/DeleteButton").gameObject, 0, 0);
            WaitForPrompt("no delete confirmation");
            mPlayer.Press("PopupTextPrompt.OnClickConfirm");
            Until(() => Stored(p => p.Decks.Count) == 1, "the deck not deleted on the server");
            Assert.DoesNotContain(Stored(p => p.Cards.SelectMany(c => c.DeckList).ToList()), id => id == stored.Id);
            Until(() => DeckButtons().Count(d => !d.IsCreateADeck) == 1 && DeckButtons().Count(d => d.IsCreateADeck) == 1, "the deck still listed");
            Assert.True(mErrors.Count == 0, string.Join("\n", mErrors));
        }

        [Fact]
        public void ACardTrainedAndOneSoldFromTheStart()
        {
            StartNewPlayer();
            ComeBackAtLevelTwo();
            OpenInventory();

            OpenStack(0, "POPUP_CardTrain");
            CCard card = mPlayer.FindScreen("POPUP_CardTrain").GetComponent<PopupCardTrain>().CardInfo.mCCard;
            string cardId = card.GetId().ToString();
            Until(() => mPlayer.FindObject("ActionButton").GetComponent<ButtonIgloo>().interactable, "no train button");
            Assert.Equal("50", mPlayer.FindObject("ActionButton/Amount").GetComponent<TMPro.TextMeshProUGUI>().text);
            mPlayer.Press("PopupCardTrain.OnBtnTrain");
            Until(() => Stored(p => p.CardById(cardId).Level) == 2, "the card not trained on the server");
            Assert.Equal(2, card.Level);
            Assert.Equal(450, DataManager.Instance.GetCurrencyAmount(ECurrency.SOFT));
            Assert.Equal(450, Stored(p => Currency(p, ECurrency.SOFT)));
            Until(() => mPlayer.FindObject("Level").GetComponent<TMPro.TextMeshProUGUI>().text.EndsWith("2"), "the level not shown after the upgrade");
            mPlayer.Press("PopupCardTrain.OnBackButtonPress");
            Until(() => !mPlayer.IsShown("POPUP_CardTrain"), "the train popup stays");

            mPlayer.Press("ScreenInventory.OnBackPressed");
            WaitForMenu();
            ChangeScene("ScreenMainMenu.OnSellCardsPressed", "SCREEN_SellCard");
            OpenStack(0, "POPUP_CardSell");
            card = mPlayer.FindScreen("POPUP_CardSell").GetComponent<PopupCardSell>().CardInfo.mCCard;
            cardId = card.GetId().ToString();
            int quantity = Stored(p => p.CardById(cardId).Quantity);
            // Every copy is in the starter deck: the sale is confirmed first.
            mPlayer.Press("PopupCardSell.OnBtnSell");
            WaitForPrompt("no sell confirmation");
            mPlayer.Press("PopupTextPrompt.OnClickConfirm");
            Until(() => Stored(p => p.CardById(cardId).Quantity) == quantity - 1, "the card not sold on the server");
            Assert.Equal(455, Stored(p => Currency(p, ECurrency.SOFT)));
            Assert.Equal(455, DataManager.Instance.GetCurrencyAmount(ECurrency.SOFT));
            Assert.Equal(quantity - 1, card.Quantity);
            Assert.True(mErrors.Count == 0, string.Join("\n", mErrors));
        }

        // ---- the rules ----------------------------------------------------------------------------

        [Fact]
        public void TheFilterNarrowsTheCollectionAFullDeckTakesNoMoreCardsAndLeavingAnIncompleteOneAsksFirst()
        {
            StartNewPlayer();
            OpenInventory();
            Until(() => DeckButtons().Count == 1, "no starter deck");

            // The spell filter keeps 2 of the 6 starter cards; switched off, all are shown again.
            Func<List<string>> shown = () => UnityEngine.Object.FindObjectsOfType<CardStack>().Where(st => st.Card != null).Select(st => st.Card.TCard.Id).OrderBy(id => id).ToList();
            Assert.Equal(6, shown().Count);
            mPlayer.Press("ScreenInventory.OnFilterPressed");
            Until(() => mPlayer.IsShown("POPUP_Filters"), "no filters");
            mPlayer.Click(mPlayer.FindObject("Type/Spell"), 0, 0);
            Assert.Equal(new[] { "TCard_Undead_Spell_Curse", "TCard_Undead_Spell_SoulCrush" }, shown());
            mPlayer.Click(mPlayer.FindObject("Type/Spell"), 0, 0);
            mPlayer.Press("PopupHandler.Close");
            Until(() => !mPlayer.IsShown("POPUP_Filters"), "the filters stay");
            Assert.Equal(6, shown().Count);

            Tap(DeckButtons()[0]);
            Until(() => Builder.IsInEditingMode(), "the deck not opened");
            DeckUI deck = Builder.SelectedDeck;
            Assert.Equal(20, deck.NumberOfCardsInDeck);

            DragFromStack(0);
            Assert.Equal(20, deck.NumberOfCardsInDeck);

            DragOutOfDeck();
            Assert.Equal(19, deck.NumberOfCardsInDeck);
            mPlayer.Press("ScreenInventory.OnBackPressed");
            WaitForPrompt("no leave prompt");
            mPlayer.Press("PopupTextPrompt.OnClickCancel");
            Until(() => !mPlayer.IsShown("POPUP_TextPrompt"), "the prompt stays");
            Assert.True(Builder.IsInEditingMode());

            // Full again, Back saves it without asking.
            DragFromStack(0);
            Assert.Equal(20, deck.NumberOfCardsInDeck);
            mPlayer.Press("ScreenInventory.OnBackPressed");
            mPlayer.Wait(0.5f);
            Assert.False(mPlayer.IsShown("POPUP_TextPrompt"));
            Assert.False(Builder.IsInEditingMode());
            Assert.Equal(20, Stored(p => p.Decks.Single().CardList.Count));
            Assert.True(mErrors.Count == 0, string.Join("\n", mErrors));
        }

        [Fact]
        public void NotEnoughSoftCurrencyIsBoughtWithHardCurrencyAndNotEnoughHardCurrencyUnlocksNoTrainer()
        {
            StartNewPlayer();
            Store(p =>
            {
                p.Level.level = 2;
                p.Currencies.Single(c => c.Type == (int)ECurrency.SOFT).Quantity = 10;
            });
            Restart();
            OpenInventory();

            // 40 soft currency short: 2 hard currency (25 soft each), then the upgrade goes on.
            OpenStack(0, "POPUP_CardTrain");
            string cardId = mPlayer.FindScreen("POPUP_CardTrain").GetComponent<PopupCardTrain>().CardInfo.mCCard.GetId().ToString();
            Until(() => mPlayer.FindObject("ActionButton").GetComponent<ButtonIgloo>().interactable, "no train button");
            mPlayer.Press("PopupCardTrain.OnBtnTrain");
            Until(() => mPlayer.IsShown("POPUP_NotEnoughSC") && mPlayer.FindObject("BuyButton/Price").GetComponent<TMPro.TextMeshProUGUI>().text == "2",
                "no not-enough-soft-currency popup asking 2 hard currency");
            Assert.Equal(1, Stored(p => p.CardById(cardId).Level));
            mPlayer.Press("PopupNotEnoughSC.OnBuySoftCurrencyPressed");
            Until(() => Stored(p => p.CardById(cardId).Level) == 2, "the card not trained after the purchase");
            Assert.Equal(0, Stored(p => Currency(p, ECurrency.SOFT)));
            Assert.Equal(148, Stored(p => Currency(p, ECurrency.HARD)));
            Assert.Equal(148, DataManager.Instance.GetCurrencyAmount(ECurrency.HARD));
            mPlayer.Press("PopupCardTrain.OnBackButtonPress");
            Until(() => !mPlayer.IsShown("POPUP_CardTrain"), "the train popup stays");

            // The second Nature trainer costs 150 hard currency.
            Tap(DeckButtons().Single(d => d.IsCreateADeck));
            Until(() => mPlayer.IsShown("POPUP_TrainerSelection") && mPlayer.FindObject("Slot2/TrainerButton(Clone)") != null
                && mPlayer.FindObject("Slot2/TrainerButton(Clone)").GetComponent<TrainerButton>().TrainerTemplate != null, "no trainers");
            Assert.Equal("Trainer_Nature_02", mPlayer.FindObject("Slot2/TrainerButton(Clone)").GetComponent<TrainerButton>().TrainerTemplate.Id);
            mPlayer.Click(mPlayer.FindObject("Slot2/TrainerButton(Clone)"), 0, 0);
            Until(() => mPlayer.FindObject("BuyPanel/BuyButton") != null, "no buy button");
            Assert.Equal("150", mPlayer.FindObject("BuyPanel/BuyButton/Price").GetComponent<TMPro.TextMeshProUGUI>().text);
            mPlayer.Press("PopupTrainerSelection.OnSelectButtonPressed");
            Until(() => mPlayer.IsShown("POPUP_NotEnoughHC"), "no not-enough-hard-currency popup");
            mPlayer.Wait(0.5f);
            Assert.Equal(1, Stored(p => p.Trainers.Count));
            Assert.Equal(148, Stored(p => Currency(p, ECurrency.HARD)));
            Assert.True(mErrors.Count == 0, string.Join("\n", mErrors));
        }
    }
}

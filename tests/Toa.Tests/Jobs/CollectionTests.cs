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
    /// <summary>
    /// Each test starts from BootToMenu and drives the game only through Player input. It then
    /// checks the outcome on the client, through DataManager and UI objects, and on the server
    /// through OnServer, and ends by requiring Errors to be empty. The MainDriver collection stops
    /// these tests from running alongside the other classes that share the same singletons and host
    /// loop.
    /// </summary>
    [Collection("MainDriver")]
    public class CollectionTests : JobRun
    {
        // ---- the player's steps ----------------------------------------------------------------

        /// <summary>
        /// A new player is level 1: one deck, and cards at the level cap. The account is raised to level 2 on the
        /// server and the player comes back.
        /// </summary>
        private void ComeBackAtLevelTwo()
        {
            // The server-side change comes first. Restart makes the client read the new level,
            // which the assert confirms through DataManager.
            Store(p => p.Level.level = 2);
            Restart();
            Assert.Equal(2, DataManager.Instance.GetPlayerLevel().Level);
        }

        private void ChangeScene(string press, string screen)
        {
            Player.Press(press);
            // The wait ends only once the target screen is shown and the loading screen has gone,
            // so the next input does not reach a screen still in transition; otherwise it fails
            // with "no" and the screen name.
            Until(() => Player.IsShown(screen) && !Player.IsShown("SCREEN_Loading"), "no " + screen);
        }

        private void OpenInventory()
        {
            ChangeScene("ScreenMainMenu.OnInventoryPressed", "SCREEN_Inventory");
        }

        private static List<DeckUI> DeckButtons()
        {
            // Inactive or disabled DeckUI objects are left out, so the count matches the entries
            // on display: the starter deck alone at level 1, plus the create entry at level 2.
            return UnityEngine.Object.FindObjectsOfType<DeckUI>().Where(d => d.isActiveAndEnabled).ToList();
        }

        private DeckBuilder Builder
        {
            // Looked up again on every read, and null while no DeckBuilder exists.
            get { return UnityEngine.Object.FindObjectOfType<DeckBuilder>(); }
        }

        /// <summary>A tap on a deck of the list (or on its create entry) opens it.</summary>
        private void Tap(DeckUI deck)
        {
            Player.Click(deck.gameObject, 600, 600);
        }

        /// <summary>A card dragged from a stack of the page onto the deck's list.</summary>
        private void DragFromStack(int stack)
        {
            // The stack index picks the object named Stacks/Stack0, Stacks/Stack1 and so on.
            Player.Drag(Player.FindObject("Stacks/Stack" + stack), 150, 500, 1100, 360);
        }

        /// <summary>The deck's first card dragged out of its list, back to the collection.</summary>
        private void DragOutOfDeck()
        {
            Player.Drag(Player.FindObject("CardsContainer/Scroll/Content/CardUI(Clone)"), 1100, 330, 600, 330);
        }

        /// <summary>The text prompt, once its caption and buttons are set (a frame after it shows).</summary>
        private void WaitForPrompt(string what)
        {
            Until(() => Player.IsShown("POPUP_TextPrompt") && Player.FindObject("POPUP_TextPrompt/Panel/Caption").GetComponent<TMPro.TextMeshProUGUI>().text != "", what);
        }

        private void OpenStack(int stack, string popup)
        {
            // The popup that opens depends on the screen: the train popup in the inventory, the
            // sell popup on the sell screen.
            Player.Click(Player.FindObject("Stacks/Stack" + stack), 150, 500);
            Until(() => Player.IsShown(popup), "no " + popup);
        }

        // ---- the server's state ---------------------------------------------------------------

        private void Store(Action<PlayerState> change)
        {
            // The lock keeps the server from changing the player while the edit and save run.
            // Single throws unless the game holds exactly one player.
            lock (Server.Game.Lock)
            {
                PlayerState player = Server.Game.Players.Single();
                change(player);
                Server.Game.Save(player);
            }
        }

        private static long Currency(PlayerState player, ECurrency currency)
        {
            // Single throws if the player has no entry, or more than one, of that currency type.
            return player.Currencies.Single(c => c.Type == (int)currency).Quantity;
        }

        // ---- the job --------------------------------------------------------------------------------

        [Fact]
        public void ADeckBuiltAndSavedFromTheStartIsReadBackAfterARestart()
        {
            BootToMenu();
            ComeBackAtLevelTwo();
            OpenInventory();
            // At level 2 there are two entries, the starter deck and the create entry, and the
            // label reads one deck out of two.
            Until(() => DeckButtons().Count == 2, "no starter deck and create entry");
            Assert.Equal("1/2", Player.FindObject("DecksContainer/Count").GetComponent<TMPro.TextMeshProUGUI>().text);

            // The create entry asks for a trainer; the owned one is preselected.
            Tap(DeckButtons().Single(d => d.IsCreateADeck));
            Until(() => Player.IsShown("POPUP_TrainerSelection") && Player.FindObject("SelectPanel/SelectButton") != null, "no trainer to select");
            Player.Press("PopupTrainerSelection.OnSelectButtonPressed");
            // Waits for the popup to close and for the builder to enter editing mode.
            Until(() => !Player.IsShown("POPUP_TrainerSelection") && Builder.IsInEditingMode(), "no deck being built");
            DeckUI deck = Builder.SelectedDeck;
            // The new deck takes the preselected trainer's faction; the server check below
            // confirms that trainer is Trainer_Undead_01.
            Assert.Equal(EFaction.Undead, deck.Faction);

            DragFromStack(0);
            DragFromStack(1);
            DragFromStack(2);
            // Three drags from three different stacks add three cards, and the label shows 3 of
            // the 20 cards a deck holds.
            Assert.Equal(3, deck.NumberOfCardsInDeck);
            Assert.Equal("3/20", Player.FindObject("CardsContainer/Count").GetComponent<TMPro.TextMeshProUGUI>().text);
            // The default name is built from the trainer's name key followed by 1.
            Assert.Equal("TRAINER/UNDEAD_01/NAME 1", Player.FindObject("CardsContainer/DeckName").GetComponent<UnityEngine.UI.InputField>().text);
            const string name = "Three undead";
            // Replacing the default lets the saved deck be found by name on the server.
            Player.Type("DeckName", name);

            // Leaving an incomplete deck asks first; Quit saves it (CreateDeck).
            Player.Press("ScreenInventory.OnBackPressed");
            WaitForPrompt("no leave prompt");
            Player.Press("PopupTextPrompt.OnClickConfirm");
            // The server's deck count goes from the starter deck's 1 to 2.
            Until(() => OnServer(p => p.Decks.Count) == 2, "no deck created on the server");
            Assert.False(Builder.IsInEditingMode());
            var stored = OnServer(p => p.Decks.Single(d => d.Name == name));
            Assert.Equal(3, stored.CardList.Count);
            Assert.Equal(OnServer(p => p.Trainers.Single(t => t.TemplateId == "Trainer_Undead_01").Id), stored.TrainerId);

            Restart();
            OpenInventory();
            // After the restart the decks are read from the server: the starter deck and the new
            // one.
            Until(() => DeckButtons().Count(d => !d.IsCreateADeck) == 2, "the decks not read back");
            DeckUI readBack = DeckButtons().Single(d => d.DeckName == name);
            Assert.Equal(3, readBack.NumberOfCardsInDeck);
            // Compared as sorted id lists, so the order of cards in the deck does not matter.
            Assert.Equal(stored.CardList.OrderBy(id => id), readBack.CardList.Select(c => c.GetId().ToString()).OrderBy(id => id));

            // Deleted (confirmed), it leaves the server and its cards' deck lists.
            Player.Click(readBack.transform.Find("DeleteHolder/DeleteButton").gameObject, 0, 0);
            WaitForPrompt("no delete confirmation");
            Player.Press("PopupTextPrompt.OnClickConfirm");
            Until(() => OnServer(p => p.Decks.Count) == 1, "the deck not deleted on the server");
            // No card may still hold the deleted deck's id in its DeckList.
            Assert.DoesNotContain(OnServer(p => p.Cards.SelectMany(c => c.DeckList).ToList()), id => id == stored.Id);
            Until(() => DeckButtons().Count(d => !d.IsCreateADeck) == 1 && DeckButtons().Count(d => d.IsCreateADeck) == 1, "the deck still listed");
            // Errors holds whatever failures the run recorded, and the message lists them all.
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void ACardTrainedAndOneSoldFromTheStart()
        {
            BootToMenu();
            ComeBackAtLevelTwo();
            OpenInventory();

            // Stack 0 of the inventory opens the train popup. Its CCard is kept so the client-side
            // level can be checked after training.
            OpenStack(0, "POPUP_CardTrain");
            CCard card = Player.FindScreen("POPUP_CardTrain").GetComponent<PopupCardTrain>().CardInfo.mCCard;
            string cardId = card.GetId().ToString();
            Until(() => Player.FindObject("ActionButton").GetComponent<ButtonIgloo>().interactable, "no train button");
            // The training price is 50 soft currency.
            Assert.Equal("50", Player.FindObject("ActionButton/Amount").GetComponent<TMPro.TextMeshProUGUI>().text);
            Player.Press("PopupCardTrain.OnBtnTrain");
            Until(() => OnServer(p => p.CardById(cardId).Level) == 2, "the card not trained on the server");
            Assert.Equal(2, card.Level);
            // A balance of 450 after paying 50 means it was 500 before, and client and server must
            // agree.
            Assert.Equal(450, DataManager.Instance.GetCurrencyAmount(ECurrency.SOFT));
            Assert.Equal(450, OnServer(p => Currency(p, ECurrency.SOFT)));
            // Only the label's last character is checked; it must become the new level, 2.
            Until(() => Player.FindObject("Level").GetComponent<TMPro.TextMeshProUGUI>().text.EndsWith("2"), "the level not shown after the upgrade");
            Player.Press("PopupCardTrain.OnBackButtonPress");
            Until(() => !Player.IsShown("POPUP_CardTrain"), "the train popup stays");

            Player.Press("ScreenInventory.OnBackPressed");
            Until(MainMenuShown, "no main menu");
            ChangeScene("ScreenMainMenu.OnSellCardsPressed", "SCREEN_SellCard");
            OpenStack(0, "POPUP_CardSell");
            card = Player.FindScreen("POPUP_CardSell").GetComponent<PopupCardSell>().CardInfo.mCCard;
            cardId = card.GetId().ToString();
            // The quantity is read from the server before the sale so the decrease can be checked
            // against it.
            int quantity = OnServer(p => p.CardById(cardId).Quantity);
            // Every copy is in the starter deck: the sale is confirmed first.
            Player.Press("PopupCardSell.OnBtnSell");
            WaitForPrompt("no sell confirmation");
            Player.Press("PopupTextPrompt.OnClickConfirm");
            Until(() => OnServer(p => p.CardById(cardId).Quantity) == quantity - 1, "the card not sold on the server");
            // The 450 left after training plus the 5 the sale pays gives 455.
            Assert.Equal(455, OnServer(p => Currency(p, ECurrency.SOFT)));
            Assert.Equal(455, DataManager.Instance.GetCurrencyAmount(ECurrency.SOFT));
            // The client's CCard object itself shows one copy fewer.
            Assert.Equal(quantity - 1, card.Quantity);
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        // ---- the rules ----------------------------------------------------------------------------

        [Fact]
        public void TheFilterNarrowsTheCollectionAFullDeckTakesNoMoreCardsAndLeavingAnIncompleteOneAsksFirst()
        {
            BootToMenu();
            OpenInventory();
            // Without ComeBackAtLevelTwo the player stays at level 1, so only the starter deck is
            // listed, with no create entry.
            Until(() => DeckButtons().Count == 1, "no starter deck");

            // The spell filter keeps 2 of the 6 starter cards; cleared, all are shown again.
            Func<List<string>> shown = () => UnityEngine.Object.FindObjectsOfType<CardStack>().Where(st => st.Card != null).Select(st => st.Card.TCard.Id).OrderBy(id => id).ToList();
            Assert.Equal(6, shown().Count);
            Player.Press("ScreenInventory.OnFilterPressed");
            Until(() => Player.IsShown("POPUP_Filters"), "no filters");
            Player.Click(Player.FindObject("Type/Spell"), 0, 0);
            Assert.Equal(new[] { "TCard_Undead_Spell_Curse", "TCard_Undead_Spell_SoulCrush" }, shown());
            Player.Click(Player.FindObject("ClearButton"), 0, 0);
            Player.Press("PopupHandler.Close");
            Until(() => !Player.IsShown("POPUP_Filters"), "the filters stay");
            Assert.Equal(6, shown().Count);

            Tap(DeckButtons()[0]);
            Until(() => Builder.IsInEditingMode(), "the deck not opened");
            DeckUI deck = Builder.SelectedDeck;
            // The starter deck is already full at 20 cards.
            Assert.Equal(20, deck.NumberOfCardsInDeck);

            DragFromStack(0);
            // A full deck takes no more, so the drag leaves it at 20.
            Assert.Equal(20, deck.NumberOfCardsInDeck);

            DragOutOfDeck();
            Assert.Equal(19, deck.NumberOfCardsInDeck);
            Player.Press("ScreenInventory.OnBackPressed");
            WaitForPrompt("no leave prompt");
            // Cancel keeps the deck open for editing with 19 cards.
            Player.Press("PopupTextPrompt.OnClickCancel");
            Until(() => !Player.IsShown("POPUP_TextPrompt"), "the prompt stays");
            Assert.True(Builder.IsInEditingMode());

            // Full again, Back saves it without asking.
            DragFromStack(0);
            Assert.Equal(20, deck.NumberOfCardsInDeck);
            Player.Press("ScreenInventory.OnBackPressed");
            // The half-second wait gives any prompt time to appear before checking that none did.
            Player.Wait(0.5f);
            Assert.False(Player.IsShown("POPUP_TextPrompt"));
            Assert.False(Builder.IsInEditingMode());
            // The server holds the single deck with all 20 cards.
            Assert.Equal(20, OnServer(p => p.Decks.Single().CardList.Count));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }

        [Fact]
        public void NotEnoughSoftCurrencyIsBoughtWithHardCurrencyAndNotEnoughHardCurrencyUnlocksNoTrainer()
        {
            BootToMenu();
            // Level 2 makes the create entry available, and cutting soft currency to 10 leaves the
            // player short of the 50 that training costs.
            Store(p =>
            {
                p.Level.level = 2;
                p.Currencies.Single(c => c.Type == (int)ECurrency.SOFT).Quantity = 10;
            });
            Restart();
            OpenInventory();

            // 40 soft currency short: 2 hard currency (25 soft each), then the upgrade goes on.
            OpenStack(0, "POPUP_CardTrain");
            string cardId = Player.FindScreen("POPUP_CardTrain").GetComponent<PopupCardTrain>().CardInfo.mCCard.GetId().ToString();
            Until(() => Player.FindObject("ActionButton").GetComponent<ButtonIgloo>().interactable, "no train button");
            Player.Press("PopupCardTrain.OnBtnTrain");
            Until(() => Player.IsShown("POPUP_NotEnoughSC") && Player.FindObject("BuyButton/Price").GetComponent<TMPro.TextMeshProUGUI>().text == "2",
                "no not-enough-soft-currency popup asking 2 hard currency");
            // Nothing is spent before the purchase, so the card is still level 1.
            Assert.Equal(1, OnServer(p => p.CardById(cardId).Level));
            Player.Press("PopupNotEnoughSC.OnBuySoftCurrencyPressed");
            Until(() => OnServer(p => p.CardById(cardId).Level) == 2, "the card not trained after the purchase");
            // The 10 held plus 2 × 25 bought, minus the 50 training price, leaves 0; hard currency
            // drops by 2, from 150 to 148.
            Assert.Equal(0, OnServer(p => Currency(p, ECurrency.SOFT)));
            Assert.Equal(148, OnServer(p => Currency(p, ECurrency.HARD)));
            Assert.Equal(148, DataManager.Instance.GetCurrencyAmount(ECurrency.HARD));
            Player.Press("PopupCardTrain.OnBackButtonPress");
            Until(() => !Player.IsShown("POPUP_CardTrain"), "the train popup stays");

            // The second Nature trainer costs 150 hard currency.
            Tap(DeckButtons().Single(d => d.IsCreateADeck));
            Until(() => Player.IsShown("POPUP_TrainerSelection") && Player.FindObject("Slot2/TrainerButton(Clone)") != null
                && Player.FindObject("Slot2/TrainerButton(Clone)").GetComponent<TrainerButton>().TrainerTemplate != null, "no trainers");
            // Slot2 holds the second Nature trainer.
            Assert.Equal("Trainer_Nature_02", Player.FindObject("Slot2/TrainerButton(Clone)").GetComponent<TrainerButton>().TrainerTemplate.Id);
            Player.Click(Player.FindObject("Slot2/TrainerButton(Clone)"), 0, 0);
            Until(() => Player.FindObject("BuyPanel/BuyButton") != null, "no buy button");
            // The trainer costs 150 against the 148 held, 2 short.
            Assert.Equal("150", Player.FindObject("BuyPanel/BuyButton/Price").GetComponent<TMPro.TextMeshProUGUI>().text);
            Player.Press("PopupTrainerSelection.OnSelectButtonPressed");
            Until(() => Player.IsShown("POPUP_NotEnoughHC"), "no not-enough-hard-currency popup");
            // Half a second gives any purchase time to reach the server before checking that none
            // did: still one trainer and 148 hard currency.
            Player.Wait(0.5f);
            Assert.Equal(1, OnServer(p => p.Trainers.Count));
            Assert.Equal(148, OnServer(p => Currency(p, ECurrency.HARD)));
            Assert.True(Errors.Count == 0, string.Join("\n", Errors));
        }
    }
}

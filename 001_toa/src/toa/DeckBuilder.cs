/*
 * A Unity component that switches the card screen between an inventory view listing decks and an
 * editing view for one selected deck, and runs the tutorial steps that take place on this screen.
 * Start subscribes to the stack page's ready event and enters inventory mode. SelectDeck stores
 * the deck, filters the stack page by its faction and enters deck-build mode, which loads that
 * deck's cards into the scroller. Adding or removing a card updates the edit header and, at the
 * matching tutorial step, reports analytics, swaps tutorial blockers and advances the tutorial.
 * IsDeckFull, GetMissingCardsInDeck, UpdateHeader and SwitchToBuilder read mCurrentSelectedDeck,
 * so SelectDeck must run before them.
 */
using System.Collections;
using com.garrarel.snowstorm.toa.module.card.component;
using FrimaEngine;
using UnityEngine;

namespace toa
{
    public class DeckBuilder : UnityBehaviour
    {
        public enum EDeckBuilderMode
        {
            /// <summary>
            /// Starting value of mMode, so the first SetDeckBuilderMode(INVENTORY) call in Start
            /// differs from the current mode and runs its switch.
            /// </summary>
            NOTHING = -1,
            INVENTORY = 0,
            DECK_BUILD
        }

        [SerializeField] private TutorialBlockerParenting m_BackButtonTutorialBlocker;
        [SerializeField] private CardsContainer           m_CardsContainer;
        [SerializeField] private TutorialBlockerParenting m_ConfirmTutorialBlocker;
        [SerializeField] private DecksContainer           m_DeckContainer;
        [SerializeField] private HeaderDeckEdit           m_HeaderDeckEdit;
        [SerializeField] private Header                   m_HeaderInventory;
        [SerializeField] private CardStackManager         m_StackManager;
        [SerializeField] private StackPageUI              m_StackPage;
        [SerializeField] private TutorialBlockerParenting m_ThumbListTutorialBlocker;

        private DeckUI                 mCurrentSelectedDeck;
        private EDeckBuilderMode       mMode = EDeckBuilderMode.NOTHING;
        private GameObject             mTutorialTap;
        /// <summary>
        /// Receives the isNatureSelected and isUndeadSelected bools. SwitchToBuilder sets them and
        /// SwitchToInventory clears both.
        /// </summary>
        [SerializeField] private Animator m_TabPositionAnimator;
        //===================================================================================================
        // VARIABLES
        //===================================================================================================
        public DeckUI SelectedDeck
        {
            get { return mCurrentSelectedDeck; }
        }
        //===================================================================================================
        // MONOBEHAVIOUR
        //===================================================================================================
        public void Awake()
        {
        }

        public void DecreaseCardAmount(CCard aCard)
        {
            // The header is updated before the tutorial check, so it counts the removal whatever
            // the tutorial step is.
            m_HeaderDeckEdit.DecreaseAmount(aCard);
            
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_INVENTORY_DRAG_THUMB)
            {
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep( EAnalyticTutorialStep.inventoryRemoveCard, "None"  );
                // At the drag-thumb step, removing a card ends that step. The thumb-list blocker
                // is turned off, the tutorial advances, and then the stack manager's blocker is
                // turned on for the next step.
                m_ThumbListTutorialBlocker.DisableTutorial();
                MonoSingleton<TutorialManager>.Instance.NextStep();
                m_StackManager.EnableTutorialBlocker();
            }
        }

        public void EnableInventoryDragging(bool aIsDragging)
        {
            m_StackManager.EnableDragging(aIsDragging);
        }

        public TutorialBlockerParenting GetThumbTutorialBlocker()
        {
            return m_ThumbListTutorialBlocker;
        }

        public void IncreaseCardAmount(CCard aCard)
        {
            m_HeaderDeckEdit.IncreaseAmount(aCard);
            // At the drag-card step, adding a card hides the drag hint and the stack blocker,
            // advances the tutorial, enables the confirm blocker, points a tap finger at the back
            // button's first displayed element, and closes the tutorial battle popup.
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_INVENTORY_DRAG_CARD)
            {                
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep( EAnalyticTutorialStep.inventoryAddCard, "None");
                MonoSingleton<TutorialManager>.Instance.HideDragFinger();
                m_StackManager.DisableTutorialBlocker();
                MonoSingleton<TutorialManager>.Instance.NextStep();
                m_ConfirmTutorialBlocker.EnableTutorial();
                MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_BackButtonTutorialBlocker.GetDisplayedElement(0), Vector3.one, new Vector3(0, 0, 1), 270.0f);
                MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_TutorialBattle);
            }
        }

        public bool IsDeckFull()
        {
            // This is an exact equality, not a >= check. For example, with numberOfCardsInDeck 8 a
            // deck holding 8 cards is full, but one holding 9 is not.
            return mCurrentSelectedDeck.CardList.Count == MonoSingleton<DataManager>.Instance.GetDeckModuleConfiguration().numberOfCardsInDeck;
        }

        public int GetMissingCardsInDeck()
        {
            // With 8 configured and 5 cards this returns 3. It is negative if the deck holds more
            // cards than configured.
            return MonoSingleton<DataManager>.Instance.GetDeckModuleConfiguration().numberOfCardsInDeck - mCurrentSelectedDeck.CardList.Count;
        }

        public bool IsInEditingMode()
        {
            return mMode == EDeckBuilderMode.DECK_BUILD;
        }

        private void OnCardTrainedTutorial()
        {
            // The listener removes itself first, so each registration made in OnPageReady shows
            // the back-button hint at most once.
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnCardTrainedTutorial, OnCardTrainedTutorial);
            m_BackButtonTutorialBlocker.EnableTutorial();
            MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_BackButtonTutorialBlocker.GetDisplayedElement(0), Vector3.one, new Vector3(0, 0, 1), 270.0f);
        }

        private void OnPageReady()
        {
            // It unsubscribes right away, so only the first page-ready event after Start is
            // handled.
            m_StackPage.OnPageReady -= OnPageReady;
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_UPGRADE_CARD)
            {
                var faction = MonoSingleton<TutorialManager>.Instance.Faction;
                // During the upgrade-card step, the stack is limited to the tutorial's faction,
                // and the screen then waits for the trained-card event.
                m_StackPage.FilterFactions(faction);
                MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnCardTrainedTutorial, OnCardTrainedTutorial);
            }
        }

        public void SelectDeck(DeckUI aSelectedDeck)
        {
            // The deck is stored before the mode change because SwitchToBuilder and UpdateHeader
            // read it. If the mode is already DECK_BUILD, the switch is skipped and the scroller
            // is not reloaded for the new deck.
            mCurrentSelectedDeck = aSelectedDeck;
            m_StackPage.FilterFactions(aSelectedDeck.Faction);
            SetDeckBuilderMode(EDeckBuilderMode.DECK_BUILD);
            UpdateHeader();
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_INVENTORY_SELECT_DECK)
            {
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep( EAnalyticTutorialStep.inventorySelectDeck, "None"  );
                m_DeckContainer.DisableDeckListTutorial();
                MonoSingleton<TutorialManager>.Instance.NextStep();
                // The thumb hint is placed only after the card scroller stops moving, so it lines
                // up with where the element finally rests.
                StartCoroutine(WaitScroller());
            }
        }

        private IEnumerator WaitScroller()
        {
            var tScroll = m_CardsContainer.GetScroller().gameObject.GetComponent<UnityEngine.UI.ScrollRect>();
            // It waits a fixed 0.2 seconds and then checks once per frame until the vertical
            // scroll velocity is approximately Mathf.Epsilon, which is effectively zero.
            yield return new WaitForSeconds(0.2f);
            while(!Mathf.Approximately(tScroll.velocity.y, Mathf.Epsilon))
            {
                yield return null;
            }
            RedisplayThumbTutorial();
        }

        public void RedisplayThumbTutorial()
        {
            // The scroller content at index 1 and its parent are registered with the thumb
            // blocker, and that element then becomes the target of the drag animation below.
            m_ThumbListTutorialBlocker.AddDisplayedElement(m_CardsContainer.GetScroller().GetContent(1), m_CardsContainer.GetScroller().GetContentParent(), true, true);
            m_ThumbListTutorialBlocker.EnableTutorial();
            MonoSingleton<TutorialManager>.Instance.PlayDragThumb(m_ThumbListTutorialBlocker.GetDisplayedElement(0), Vector3.one, new Vector3(-5, 0, 0), 3.0f);
        }

        public void SetDeckBuilderMode(EDeckBuilderMode aMode)
        {
            // Setting the same mode again does nothing. Setting NOTHING only stores the value,
            // because no case handles it.
            if (aMode != mMode)
            {
                mMode = aMode;

                switch (aMode)
                {
                    case EDeckBuilderMode.INVENTORY:
                        SwitchToInventory();
                        break;
                    case EDeckBuilderMode.DECK_BUILD:
                        SwitchToBuilder();
                        break;
                }
            }
        }

        public void Start()
        {
            // The subscription is made before the mode change, so a ready event raised during the
            // inventory switch is not missed.
            m_StackPage.OnPageReady += OnPageReady;
            SetDeckBuilderMode(EDeckBuilderMode.INVENTORY);
        }

        public void UpdateHeader()
        {
            // Faction, trainer and statistics all come from mCurrentSelectedDeck, so a deck must
            // already be selected.
            m_HeaderDeckEdit.SetFaction(mCurrentSelectedDeck.Faction);
            m_HeaderDeckEdit.SetTrainer(mCurrentSelectedDeck.TrainerId);
            m_HeaderDeckEdit.SetStatisticFromDeck(mCurrentSelectedDeck);
        }

        //===================================================================================================
        // PRIVATE METHODS
        //===================================================================================================
        private void SwitchToBuilder()
        {
            m_DeckContainer.Show( false );
            m_CardsContainer.Show( true );
            m_HeaderInventory.Show( false );
            m_HeaderDeckEdit.Show( true );
            m_StackManager.EnableUpgrade( true );
            // The selected deck's cards are loaded after the containers are shown.
            m_CardsContainer.LoadCardsInScroller( mCurrentSelectedDeck, true );
            // Only Nature and Undead set a tab bool. For any other faction both stay false,
            // because SwitchToInventory cleared them.
            if(mCurrentSelectedDeck.Faction == EFaction.Nature)
            {
                m_TabPositionAnimator.SetBool("isNatureSelected", true);
            }
            else if (mCurrentSelectedDeck.Faction == EFaction.Undead)
            {
                m_TabPositionAnimator.SetBool("isUndeadSelected", true);
            }
        }

        private void SwitchToInventory()
        {
            m_DeckContainer.Show( true );
            m_CardsContainer.Show( false );
            m_HeaderInventory.Show( true );
            m_HeaderDeckEdit.Show( false );
            // Upgrading stays enabled in inventory mode as well as in builder mode.
            m_StackManager.EnableUpgrade(true);
            m_DeckContainer.ShowDeckInScroller();
            m_TabPositionAnimator.SetBool("isNatureSelected", false);
            m_TabPositionAnimator.SetBool("isUndeadSelected", false);

            // At the confirm step, returning to inventory counts as confirming the deck. It ends
            // that step and moves the tap hint to the back button.
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_INVENTORY_CONFIRM)
            {
                MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep( EAnalyticTutorialStep.inventoryConfirmDeck, "None"  );
                m_ConfirmTutorialBlocker.DisableTutorial();
                MonoSingleton<TutorialManager>.Instance.NextStep();
                m_BackButtonTutorialBlocker.EnableTutorial();
                MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_BackButtonTutorialBlocker.GetDisplayedElement(0), Vector3.one, new Vector3(0, 0, 1), 270.0f);
            }
        }

        public void SaveDeck()
        {
            // Saving is handled entirely by the cards container.
            m_CardsContainer.OnSave();
        }
    }
}

/*
 * Builds and maintains the scrolling list of saved decks on the inventory screen. It adds a
 * create-a-deck entry while fewer decks are saved than the unlocked limit. ShowDeckInScroller
 * rebuilds the whole list from saved deck data at the end of the frame. Every entry comes from
 * CreateDeck, which wires the entry's select and delete events back to this component and records
 * it in mDeckArray. Trainer validation events either add a fresh deck or change the trainer of the
 * selected one, and the deck-count label is refreshed after each change. The listeners added in
 * Awake are removed in OnDestroy.
 */
using FrimaEngine;
using AllalorEngine = FrimaEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class DecksContainer : AllalorEngine.UnityBehaviour
    {
        #region=====================================FIELDS=
        [SerializeField]
        GameObject[] m_ButtonDeckAnchor = null;

        [SerializeField]
        DeckBuilder m_DeckBuilder = null;

        [SerializeField]
        TutorialBlockerParenting m_DeckListTutorialBlocker = null;

        [SerializeField]
        DynamicScroller m_DynamicScroller = null;

        [SerializeField]
        ScrollRect m_ScrollRect = null;

        [SerializeField]
        GameObject m_ScrollRectContent = null;

        [SerializeField]
        TMPro.TextMeshProUGUI m_TextNumberOfDeck = null;

        /// <summary>
        /// Loaded once in Awake through the prefab map; every list entry is instantiated from it.
        /// </summary>
        GameObject mDeckPrefab = null;
        /// <summary>
        /// Size of one entry, taken from the first instance CreateDeck makes; zero means it has not
        /// been measured yet. Its height sets the vertical spacing of the entries.
        /// </summary>
        Vector2 mDeckPrefabSize = Vector2.zero;
        /// <summary>
        /// True while the list holds the create-a-deck button, so the count label can leave it out.
        /// </summary>
        bool m_HasNewDeckButtonInScroller = false;

        readonly Vector3 DECK_BUTTON_SCALE = new Vector3(0.85f, 0.85f, 0.85f);
        #endregion

        #region=====================================METHODS
        /// <summary>
        /// Every entry made by CreateDeck, the create-a-deck button included; Clear destroys all of
        /// them before each rebuild.
        /// </summary>
        List<DeckUI> mDeckArray = new List<DeckUI>();

        public void Awake()
        {
            mDeckPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.DeckButton));
            // Both listeners registered here are removed by matching calls in OnDestroy.
            MonoSingleton<EventManager>.Instance.AddListener<com.garrarel.snowstorm.toa.module.trainer.component.CTrainer, bool>(
                EGlobalEvent.OnTrainerValidated, OnTrainerSelected);
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnTransitionOutCompleted, OnTransitionOutCompleted);
        }

        public void OnButtonNewDeck()
        {
            MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
            // A new deck starts from the neutral faction with no trainer preselected; the popup's
            // choice comes back through the OnTrainerValidated event, handled by
            // OnTrainerSelected.
            PopupTrainerSelection.SPopupTrainerConfig lPopupTrainerConfig;
            lPopupTrainerConfig.mIsNewDeck = true;
            lPopupTrainerConfig.mFaction = EFaction.Neutral;
            lPopupTrainerConfig.mSelectedTrainerTemplateId = string.Empty;
            MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_TrainerSelection, lPopupTrainerConfig);
        }

        public void OnDestroy()
        {
            // Stops a pending list rebuild so it does not run once this object is being destroyed.
            StopAllCoroutines();
            MonoSingleton<EventManager>.Instance.RemoveListener<com.garrarel.snowstorm.toa.module.trainer.component.CTrainer, bool>(
                EGlobalEvent.OnTrainerValidated, OnTrainerSelected);
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnTransitionOutCompleted, OnTransitionOutCompleted);
        }

        public void Show(bool aIsShow)
        {
            gameObject.SetActive(aIsShow);
        }

        public void ShowDeckInScroller()
        {
            // The rebuild runs in a coroutine and happens at the end of the current frame, not
            // during this call.
            StartCoroutine(DoShowDeckInScroller());
        }

        private void Clear()
        {
            for (int i = 0; i < mDeckArray.Count; ++i)
            {
                mDeckArray[i].gameObject.Destroy();
            }
            mDeckArray.Clear();
        }

        DeckUI CreateDeck()
        {
            GameObject lDeck = Instantiate(mDeckPrefab);
            // Only the first instance is measured; all entries come from the same prefab, so later
            // ones reuse the cached size.
            if (mDeckPrefabSize == Vector2.zero)
            {
                var lNewDeckRectTransform = lDeck.GetComponent<RectTransform>();
                mDeckPrefabSize = new Vector2(lNewDeckRectTransform.rect.width, lNewDeckRectTransform.rect.height);
            }

            var lNewDeckUI = lDeck.GetComponent<DeckUI>();
            lNewDeckUI.OnDeckSelected += OnDeckSelected;
            lNewDeckUI.OnDeckDeleted += OnDeckDeleted;
            lNewDeckUI.ShowDeleteButton(true);
            // Registering the entry here is what lets Clear destroy it and UpdateNumberOfDecks
            // count it.
            mDeckArray.Add(lNewDeckUI);
            return lNewDeckUI;
        }

        private IEnumerator DoShowDeckInScroller()
        {
            yield return new WaitForEndOfFrame();
            Clear();
            m_DynamicScroller.Clear();
            int lUnlockedDecks = MonoSingleton<ParameterManager>.Instance.GetNumberOfDeckUnlocked();
            var lSavedDecksCData = MonoSingleton<DataManager>.Instance.GetAllDecks();
            // One slot per saved deck, plus one for the create-a-deck button while the unlocked
            // limit is not reached. Example: 3 unlocked and 2 saved gives 3 slots; 3 saved also
            // gives 3.
            var lListSize = lSavedDecksCData.Count >= MonoSingleton<ParameterManager>.Instance.GetNumberOfDeckUnlocked() ? lSavedDecksCData.Count : lSavedDecksCData.Count + 1;
            m_DynamicScroller.Resize(lListSize);

            for (int iDeck = 0; iDeck < lSavedDecksCData.Count; iDeck++)
            {
                var tDeck = CreateDeck();
                tDeck.DeckSlotNumber = iDeck;
                tDeck.transform.SetParent(m_ScrollRectContent.transform);
                tDeck.transform.localScale = DECK_BUTTON_SCALE;
                m_DynamicScroller.AddContent(tDeck.gameObject);
                // Saved decks at or beyond the unlocked count show a lock with their level
                // requirement instead of their contents; with 2 unlocked, deck index 2 is locked.
                if (iDeck >= lUnlockedDecks)
                {
                    tDeck.SetLocked(MonoSingleton<ParameterManager>.Instance.GetDeckLevelRequirement(iDeck));
                }
                else
                {
                    tDeck.Load(lSavedDecksCData[iDeck], true);
                }

                // Entries are stacked downward from the content top by their own height, each
                // centred in its slot. With a height of 200, deck 0 sits at -100 and deck 1 at
                // -300.
                tDeck.transform.localPosition = new Vector3(0f, -(mDeckPrefabSize.y / 2f + iDeck * mDeckPrefabSize.y));
            }

            // Same test as the list size above, so the extra slot reserved there is filled by the
            // create-a-deck button.
            if (lSavedDecksCData.Count < MonoSingleton<ParameterManager>.Instance.GetNumberOfDeckUnlocked())
            {
                ShowCreateADeckButton();
            }
            else
            {
                m_HasNewDeckButtonInScroller = false;
            }

            UpdateDeckContainer();

            m_DeckBuilder.EnableInventoryDragging(false);


            // During the deck selection tutorial step, the list blocker is turned on again after
            // each rebuild.
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_INVENTORY_SELECT_DECK)
            {
                m_DeckListTutorialBlocker.EnableTutorial();
            }
        }

        void ShowCreateADeckButton()
        {
            // The button takes the slot right after the last saved deck, using the same spacing
            // formula as DoShowDeckInScroller.
            int lNumberOfActiveDeck = MonoSingleton<DataManager>.Instance.GetAllDecks().Count;
            var lDeck = CreateDeck();
            lDeck.SetCreateDeck();
            lDeck.transform.SetParent(m_ScrollRectContent.transform);
            lDeck.transform.localScale = DECK_BUTTON_SCALE;
            m_DynamicScroller.AddContent(lDeck.gameObject);

            lDeck.transform.localPosition = new Vector3(0f, -(mDeckPrefabSize.y / 2f + lNumberOfActiveDeck * mDeckPrefabSize.y));
            // CreateDeck shows the delete button on every entry, so it is hidden again for this
            // one.
            lDeck.ShowDeleteButton(false);
            m_HasNewDeckButtonInScroller = true;
        }

        public void DisableDeckListTutorial()
        {
            m_DeckListTutorialBlocker.DisableTutorial();
        }

        void OnDeckDeleted(DeckUI aDeletedDeck)
        {
            var lModule = allalor.common.patterns.Singleton<com.garrarel.snowstorm.core.module.ModuleManager>.Instance.GetModule<com.garrarel.snowstorm.toa.module.deck.DeckModule>();
            // The deck is removed from the module first, then its id is stripped from the deck
            // list of each card it held.
            lModule.DeleteDeck(aDeletedDeck.DeckId);
            for (int lCardIndex = 0; lCardIndex < aDeletedDeck.CardList.Count; lCardIndex++)
            {
                aDeletedDeck.CardList[lCardIndex].DeckList.Remove(aDeletedDeck.DeckId);
            }
            // Unsubscribing the entry and removing it from mDeckArray and the scroller before the
            // rebuild keeps it out of the deck count.
            mDeckArray.Remove(aDeletedDeck);
            aDeletedDeck.OnDeckSelected -= OnDeckSelected;
            aDeletedDeck.OnDeckDeleted -= OnDeckDeleted;
            m_DynamicScroller.RemoveContent(aDeletedDeck.gameObject);
            UpdateDeckContainer();
            // The full list is rebuilt at the end of the frame, which lays out the remaining decks
            // again and may bring back the create-a-deck button.
            ShowDeckInScroller();
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnDeckDeleted);
        }

        void OnDeckSelected(DeckUI aSelectedDeck)
        {
            // Taps are acted on only while the scroll view's vertical velocity is below 1. The
            // create-a-deck entry opens the trainer popup like the new-deck button; any other
            // entry goes to the deck builder.
            if (m_ScrollRect.velocity.y < 1f)
            {
                MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_DeckSelection.ToString());
                if (aSelectedDeck.IsCreateADeck)
                {
                    OnButtonNewDeck();
                }
                else
                {
                    m_DeckBuilder.SelectDeck(aSelectedDeck);
                }
            }
        }

        void OnTrainerSelected(com.garrarel.snowstorm.toa.module.trainer.component.CTrainer aTrainer, bool aIsNew)
        {
            // aIsNew is the flag sent with OnTrainerValidated. When true, a blank deck is created
            // with the chosen trainer, selected in the builder and appended to the scroller.
            // Otherwise only the trainer of the builder's selected deck changes and its header is
            // redrawn.
            if (aIsNew)
            {
                var lNewDeckUi = CreateDeck();
                lNewDeckUi.Load(true);
                lNewDeckUi.SetTrainer(aTrainer.GetId());
                lNewDeckUi.DrawDeck();
                m_DeckBuilder.SelectDeck(lNewDeckUi);
                m_DynamicScroller.AddContent(lNewDeckUi.gameObject);
            }
            else
            {
                m_DeckBuilder.SelectedDeck.SetTrainer(aTrainer.GetId());
                m_DeckBuilder.UpdateHeader();
            }

            UpdateDeckContainer();
        }

        void OnTransitionOutCompleted()
        {
            // In the deck selection tutorial step, the first list entry whose faction matches the
            // tutorial faction is highlighted, pointed at and explained; the loop stops at that
            // first match.
            if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_INVENTORY_SELECT_DECK)
            {
                var lActiveDecks = m_DynamicScroller.GetContent();
                var lFirstCardFaction = MonoSingleton<TutorialManager>.Instance.Faction;
                for (int lDeckIt = 0; lDeckIt < lActiveDecks.Count; ++lDeckIt)
                {
                    DeckUI lDeckListInst = lActiveDecks[lDeckIt].GetComponent<DeckUI>();
                    // Entries without a DeckUI component are skipped.
                    if (lDeckListInst != null && lFirstCardFaction == lDeckListInst.Faction)
                    {
                        GameObject lDeckToBlock = m_DynamicScroller.GetContent(lDeckIt);

                        m_DeckListTutorialBlocker.AddDisplayedElement(lDeckToBlock, m_DynamicScroller.GetContentParent());
                        m_DeckListTutorialBlocker.EnableTutorial();
                        MonoSingleton<TutorialManager>.Instance.PlayTapFinger(
                            lDeckToBlock, new Vector3(1, -1, 1), new Vector3(0, 0, 1), 270.0f);
                        MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(
                            EScreen.POPUP_TutorialBattle, ETutorialBubble.SELECT_A_DECK);

                        break;
                    }
                }
            }
        }

        void UpdateDeckContainer()
        {
            UpdateNumberOfDecks();
        }

        void UpdateNumberOfDecks()
        {
            // Example: two saved decks plus the create-a-deck button give 3 entries, shown as 2/3
            // when 3 decks are unlocked.
            int lNumberOfDecks = mDeckArray.Count;
            if (m_HasNewDeckButtonInScroller)
            {
                lNumberOfDecks--;
            }
            m_TextNumberOfDeck.text = lNumberOfDecks.ToString() + "/" + MonoSingleton<ParameterManager>.Instance.GetNumberOfDeckUnlocked();
        }
        #endregion
    }
}

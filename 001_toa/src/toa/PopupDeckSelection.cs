/*
 * Shows the deck selection popup, with one DeckUI per slot in m_Buttons. Start registers for the
 * global deck-selected event, announces the popup, and starts a coroutine that builds the slots
 * across several frames and then shows the popup. During the tutorial, slots whose trainer faction
 * matches the tutorial faction are passed to the tutorial blocker. When a deck-selected event
 * arrives, the popup closes itself and ignores the close button from then on.
 */
using System.Collections;
using System.Collections.Generic;
using FrimaEngine;
using UnityEngine;

namespace toa
{
    public class PopupDeckSelection : ToaUIScreen
    {
        [SerializeField] private GameObject[] m_Buttons;
        [SerializeField] private TutorialBlockerParenting m_TutorialBlocker;

        [SerializeField] private Animator m_MasterAnimator;

        private bool mDeckChosen;
        private List<DeckUI> mDeckList;

        public void OnClosePressed()
        {
            // Once a deck is chosen the popup is already hiding itself, so a late close press does
            // nothing.
            if(!mDeckChosen)
            {
                MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
                MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_DeckSelection);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (mDeckList != null)
            {
                mDeckList.Clear();
            }
            MonoSingleton<EventManager>.Instance.RemoveListener<com.garrarel.entitysystem.entity.EntityId>(EGlobalEvent.OnDeckSelected, OnDeckSelected);
        }

        public void Awake()
        {
        }

        protected override void Start()
        {
            base.Start();
            MonoSingleton<EventManager>.Instance.AddListener<com.garrarel.entitysystem.entity.EntityId>(EGlobalEvent.OnDeckSelected, OnDeckSelected);
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnDeckSelectionOpened);
            
            StartCoroutine(InitDeckSelection());
        }

        private IEnumerator InitDeckSelection()
        {
            List<com.garrarel.snowstorm.toa.module.deck.component.CDeck> tAvailableDecks = MonoSingleton<DataManager>.Instance.GetAllDecks();
            yield return null;

            int tNumberOfDecksUnlocked = MonoSingleton<ParameterManager>.Instance.GetNumberOfDeckUnlocked();
            yield return null;
            
            mDeckList = new List<DeckUI>();
            // The constructor argument only presets capacity. Both lists start empty.
            List<int> tIndex = new List<int>(MonoSingleton<ParameterManager>.Instance.GetMaximumNumberOfDeck());
            List<int> tLocked = new List<int>(MonoSingleton<ParameterManager>.Instance.GetMaximumNumberOfDeck());

            for (int i = 0; i < m_Buttons.Length; ++i)
            {
                yield return null;

                GameObject tButton = Instantiate<GameObject>(MonoSingleton<CacheManager>.Instance.m_DeckPrefab);
                Transform tButtonTransform = tButton.GetComponent<Transform>();
                // Parents each new deck widget under its slot and resets its local position and
                // scale, so it lines up with the slot.
                tButtonTransform.SetParent(m_Buttons[i].transform);
                tButtonTransform.localPosition = Vector3.zero;
                tButtonTransform.localScale = Vector3.one;
                
                DeckUI tButtonScript = tButton.GetComponent<DeckUI>();
                mDeckList.Add(tButtonScript);

                // Slots at or past the unlocked count are locked. Below that count they are loaded
                // when a deck exists, and marked empty otherwise. With 5 slots, 3 unlocked and 2
                // decks: slots 0 and 1 load, slot 2 is empty, and slots 3 and 4 are locked.
                if (i >= tNumberOfDecksUnlocked)
                {
                    //index of the locked deck
                    tLocked.Add(i);
                }
                else if (i < tAvailableDecks.Count)
                {
                    tButtonScript.Load(tAvailableDecks[i], false);
                    if (MonoSingleton<TutorialManager>.Instance.IsInTutorial)
                    {
                        com.garrarel.snowstorm.toa.module.trainer.component.CTrainer tTrainer = MonoSingleton<DataManager>.Instance.GetTrainerByEntityId(tAvailableDecks[i].TrainerId);
                        EFaction tFaction = (EFaction)tTrainer.Faction;
                        if (tFaction == MonoSingleton<TutorialManager>.Instance.Faction)
                        {
                            m_TutorialBlocker.AddDisplayedElement(tButton, m_Buttons[i]);
                        }
                    }
                }
                else
                {
                    // index of the empty deck
                    tIndex.Add(i);
                }
            }

            yield return null;
            m_MasterAnimator.SetBool("isVisible", true);
            
            yield return null;

            // Status updates run after the visibility bool is set, one frame later.
            for (int i = 0; i < tAvailableDecks.Count; ++i)
            {
                mDeckList[i].CheckValidityAndUpdateStatus();
            }

            for (int i = 0; i < tIndex.Count; ++i)
            {
                mDeckList[tIndex[i]].SetEmpty();
            }
            tIndex.Clear();

            for (int i = 0; i < tLocked.Count; ++i)
            {
                // Each locked widget is waited on until it reports IsReady, then given the level
                // requirement for its own slot index.
                while (!mDeckList[tLocked[i]].IsReady)
                {
                    yield return null;
                }
                mDeckList[tLocked[i]].SetLocked(MonoSingleton<ParameterManager>.Instance.GetDeckLevelRequirement(tLocked[i]));
            }

            if (MonoSingleton<TutorialManager>.Instance.IsInTutorial)
            {
                StartCoroutine(WaitForTransition());
            }
        }

        public IEnumerator WaitForTransition()
        {
            // Polls the base layer until the Idle state is reached, so the tutorial finger appears
            // after the opening animation ends.
            while (!m_MasterAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                yield return null;
            }

            m_TutorialBlocker.EnableTutorial();
            MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_TutorialBlocker.GetDisplayedElement(0), Vector3.one, Vector3.zero, 0f);
        }
        
        /// <summary>
        /// Runs for any deck-selected event while the popup exists. It releases the tutorial
        /// blocker first, then records the choice and hides the popup.
        /// </summary>
        private void OnDeckSelected(com.garrarel.entitysystem.entity.EntityId aDeckId)
        {
            if(MonoSingleton<TutorialManager>.Instance.IsInTutorial)
            {
                m_TutorialBlocker.DisableTutorial();
            }

            mDeckChosen = true;
            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_DeckSelection);
        }
    }
}

/*
 * Drives the paged card inventory screen and its faction tabs. It toggles between the deck
 * inventory and the full collection, and hides faction tabs a deck cannot use. It enables the
 * previous and next buttons according to whether any page or unfiltered faction lies in that
 * direction. Page state, the current faction index, the filter list and UpdateCards are inherited
 * from StackPages. The OnPageChanged override syncs the buttons, the selected tab and the top
 * background. Filter-update and deck-creator-left events are listened to from OnStart until
 * OnDestroy.
 */
using FrimaEngine;
using AllalorEngine = FrimaEngine;
using I2.Loc;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class StackPageUI : StackPages
    {
        #region ===========================================  DELEGATES

        public delegate void PageReadyDelegate();
        public event PageReadyDelegate OnPageReady;

        #endregion ========================================  DELEGATES
        #region ===========================================  FIELDS

        /// <summary>
        /// Indexed by faction tab index, 0 to 2, as are the border line sprites below;
        /// UpdateTopBackground ignores any other index.
        /// </summary>
        string[] mTopBgImages = { "UI_IMG_Background_Nature", "UI_IMG_Background_Undead", "UI_IMG_Background_Selrofen" };
        string[] mTopBorderImages = { "UI_IMG_LineNature", "UI_IMG_LineUndead", "UI_IMG_LineSelrofen" };
       
        #endregion ========================================  FIELDS

        #region ===========================================  INSPECTOR FIELDS

        [SerializeField]
        ButtonIgloo m_NextButton = null;

        [SerializeField]
        ButtonIgloo m_PreviousButton = null;

        [SerializeField]
        TabControl m_TabControl = null;

        [SerializeField]
        TextMeshProUGUI m_TextCollectionButton = null;

        [SerializeField]
        TextMeshProUGUI m_TextScreenName = null;

        [SerializeField]
        GameObject m_DecksGameObject = null;
        [SerializeField]
        GameObject m_CollectionGameObject = null;

        [SerializeField]
        ImageIgloo m_TopBackgroundImage = null;
        [SerializeField]
        ImageIgloo m_TopBackgroundLine = null;

        #endregion ========================================  INSPECTOR FIELDS

        #region ===========================================  METHODS

        /// <summary>
        /// Every faction other than the deck's goes into the filter, except Selrofen, which is never
        /// filtered. The deck's own tab index is remembered.
        /// </summary>
        public void FilterFactions(EFaction aDeckFaction)
        {
            int lCurrentDeckFactionIndex = -1;
            mFilteredFactionIndexes.Clear();
            for (int i = 0; i < m_FactionInfo.Length; ++i)
            {
                if (m_FactionInfo[i].Faction == aDeckFaction)
                {
                    lCurrentDeckFactionIndex = i;
                }
                else if (m_FactionInfo[i].Faction != EFaction.Selrofen)
                {
                    mFilteredFactionIndexes.Add(i);
                }
            }

            // Leaving collection mode and being moved off a filtered tab both call for showing the
            // first page again.
            bool lMustChangeTabAndCards = false;
            if (mIncludeCollection)
            {
                // Only the labels are reset here; the decks and collection objects keep whatever
                // OnCollectionPressed last set.
                mIncludeCollection = false;
                m_TextScreenName.text = ScriptLocalization.Get("UI/BUTTON/BTN_Inventory");
                m_TextCollectionButton.text = ScriptLocalization.Get("UI/BUTTON/BTN_Collection");
                lMustChangeTabAndCards = true;
            }

            // If the open tab is now filtered, the view jumps to the deck's own faction tab.
            // Example: with tab 0 open, a deck of the faction at index 1 switches the view to tab
            // 1.
            if (mFilteredFactionIndexes.Contains(mCurrentFactionIndex))
            {
                mCurrentFactionIndex = lCurrentDeckFactionIndex;
                lMustChangeTabAndCards = true;
            }

            if (lMustChangeTabAndCards)
            {
                UpdateCards(UIPaging.EUpdatePageMode.First);
            }
            // Filtered tabs stay hidden until OnDeckCreatorLeft shows them again.
            ShowTab(mFilteredFactionIndexes, false);
        }

        public void OnCollectionPressed()
        {
            MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
            // Each press flips between the collection view and the deck inventory view, then shows
            // the first page.
            if (!mIncludeCollection)
            {
                mIncludeCollection = true;
                m_TextScreenName.text = ScriptLocalization.Get("UI/SCREEN/SCREEN_Inventory_CollectionTitle");
                m_TextCollectionButton.text = ScriptLocalization.Get("UI/BUTTON/BTN_Inventory");

                // For deck editing, we want to show the number of card in the deck, but that feature isn't neccessary in this screen, that's why we disable it here.
                m_DecksGameObject.SetActive(false);
                m_CollectionGameObject.SetActive(true);
                ShowCardQuantity = false;

                m_ShowUpgrades = false;

                mIsInCollectionScreen = true;
            }
            else
            {
                mIncludeCollection = false;
                m_TextScreenName.text = ScriptLocalization.Get("UI/SCREEN/SCREEN_Inventory_Title");
                m_TextCollectionButton.text = ScriptLocalization.Get("UI/BUTTON/BTN_Collection");

                m_DecksGameObject.SetActive(true);
                m_CollectionGameObject.SetActive(false);
                ShowCardQuantity = true;
                m_ShowUpgrades = true;
                mIsInCollectionScreen = false;
            }

            UpdateCards(UIPaging.EUpdatePageMode.First);
        }

        public void OnNextPressed()
        {
            MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
            NextPage();
        }
        private void UpdateTopBackground()
        {
            if (m_TopBackgroundImage != null )
            {
                // Indexes outside 0 to 2 leave the current sprites in place.
                if(mCurrentFactionIndex >= 0 && mCurrentFactionIndex < 3)
                {                  
                    m_TopBackgroundImage.ChangeSprite(mTopBgImages[mCurrentFactionIndex]);
                    m_TopBackgroundLine.ChangeSprite(mTopBorderImages[mCurrentFactionIndex]);
                }
            }
        }
        public void OnPreviousPressed()
        {
            MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
            PreviousPage();
        }

        public void OnTabChanged(int aIndex)
        {
            // Presses on the tab already open, or on a filtered tab, are ignored.
            if (mCurrentFactionIndex != aIndex && !mFilteredFactionIndexes.Contains(aIndex))
            {
                MonoSingleton<AllalorEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());
                mCurrentFactionIndex = aIndex;
                UpdateCards(UIPaging.EUpdatePageMode.First);
            }
        }

        public void ShowTab(List<int> aFactionIndexList, bool aIsShow)
        {
            m_TabControl.ShowIndex(aFactionIndexList, aIsShow);
        }

        protected override void OnPageChanged()
        {
            // Top margin
            bool lHasPrevious = (mCurrentFactionIndex == 0 && mPaging.IsFirst) ? false : true;
            // Previous is off on the first page of the first faction. It is also off on the first
            // page of a later faction when every faction before it is filtered. Example: at index
            // 2 on its first page with only index 1 filtered, index 0 is found and Previous stays
            // on.
            if (mCurrentFactionIndex > 0 && mPaging.IsFirst)
            {
                lHasPrevious = false;
                for (var i = mCurrentFactionIndex - 1; i >= 0; i--)
                {
                    if (!mFilteredFactionIndexes.Contains(i))
                    {
                        lHasPrevious = true;
                        break;
                    }
                }
            }
            // Bottom margin
            bool lHasNext = (mCurrentFactionIndex == (mInventory.FactionCount - 1) && mPaging.IsLast) ? false : true;
            // Next mirrors this: it is off on the last page when no unfiltered faction follows,
            // with FactionCount taken from the inventory.
            if (mCurrentFactionIndex < (mInventory.FactionCount - 1) && mPaging.IsLast)
            {
                lHasNext = false;
                for (var i = mCurrentFactionIndex + 1; i <= (mInventory.FactionCount - 1); i++)
                {
                    if (!mFilteredFactionIndexes.Contains(i))
                    {
                        lHasNext = true;
                        break;
                    }
                }
            }

            m_PreviousButton.interactable = lHasPrevious;
            // A disabled button also gets the Disabled animator trigger when it has an Animator.
            if (!lHasPrevious)
            {
                Animator lNextAnimator = m_PreviousButton.gameObject.GetComponent<Animator>();
                if (lNextAnimator)
                {
                    lNextAnimator.SetTrigger("Disabled");
                }
            }
            m_NextButton.interactable = lHasNext;
            if (!lHasNext)
            {
                Animator lPreviousAnimator = m_NextButton.gameObject.GetComponent<Animator>();
                if (lPreviousAnimator)
                {
                    lPreviousAnimator.SetTrigger("Disabled");
                }
            }

            // The tab highlight and the top background follow the faction now shown.
            m_TabControl.SelectIndex(mCurrentFactionIndex);
            UpdateTopBackground();

        }

        protected override void OnStart()
        {
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnUpdateFilter, UpdateOnFilterDemand);
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnDeckCreatorLeft, OnDeckCreatorLeft);
            // Subscribers to OnPageReady are told once the listeners above are registered.
            if (OnPageReady != null)
            {
                OnPageReady();
            }
        }

        new protected void OnDestroy()
        {
            base.OnDestroy();
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnUpdateFilter, UpdateOnFilterDemand);
            MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnDeckCreatorLeft, OnDeckCreatorLeft);
        }

        private void OnDeckCreatorLeft()
        {
            // Leaving the deck creator shows every hidden tab and empties the filter, so all
            // factions can be browsed again.
            ShowTab(mFilteredFactionIndexes, true);
            mFilteredFactionIndexes.Clear();
        }

        private void UpdateOnFilterDemand()
        {
            // Any filter change reloads the cards from the first page.
            UpdateCards(UIPaging.EUpdatePageMode.First);
        }

        #endregion ========================================  METHODS
    }
}

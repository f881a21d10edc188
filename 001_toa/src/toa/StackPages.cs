/*
 * Pages a player's cards by faction onto the card stacks of the base CardStackManager, acting as
 * the observer that UIPaging calls to fill or clear each stack. Start launches a coroutine that
 * builds the card inventory, picks the first configured faction that has cards, subscribes to
 * events and shows the first page. UpdateCards rebuilds the sorted list for the current faction
 * and hands it to UIPaging. NextPage and PreviousPage move within a faction's pages and cross to
 * the neighbouring faction at either end, while the event handlers keep the inventory and the
 * per-card exemption counts current and redraw.
 */
using System.Collections.Generic;
using I2.Loc;
using System.Collections;
using com.garrarel.entitysystem.entity;
using com.garrarel.snowstorm.toa.module.card.component;
using FrimaEngine;
using UnityEngine;

namespace toa
{
	public class StackPages : CardStackManager, IPageObserver
	{
		/// <summary>
		/// Inspector data for each faction. In this class only Faction is read, to choose which
		/// cards to list.
		/// </summary>
		[System.Serializable]
		public struct FactionInfo
		{
			public Color Background;
			public string BackgroundSprite;
			public EFaction Faction;
			public Color Glow;
			public string LineSprite;
		}

		[SerializeField]
		private GameObject m_NoCardWarning;
        /// <summary>
        /// Index into m_FactionInfo. It is -1 until LoadPages finds a faction with cards, and
        /// UpdateCards keeps the old list while the index is out of range.
        /// </summary>
        protected int mCurrentFactionIndex;
        /// <summary>
        /// When true, UpdateCards lists the collection instead of the inventory. LoadPages sets it
        /// to false.
        /// </summary>
        protected bool mIncludeCollection;
        protected CCardInventory mInventory;

        protected UIPaging mPaging;
        [SerializeField]
        protected FactionInfo[] m_FactionInfo;
        [SerializeField]
        private CCardInventory.EStackingMode m_StackingMode;
        [SerializeField]
        private bool m_FilterStarterCards;
        /// <summary>
        /// Number of copies per card id taken from the inventory or named by the exemption-list
        /// open event. DisplayElement passes this count to the stack as its extra count.
        /// </summary>
        private Dictionary<EntityId, int> mExemptionList;

        /// <summary>
        /// Cards of the current faction in display order. The element indexes from UIPaging point
        /// into this list.
        /// </summary>
        private List<CardData> mFilteredList;
        /// <summary>
        /// Faction indexes that NextPage and PreviousPage step over.
        /// </summary>
        protected List<int> mFilteredFactionIndexes;
        [SerializeField]
        private bool m_ShowExtras;

		public CCardInventory Inventory
        {
            get { return mInventory; }
        }
		protected bool ShowCardQuantity { get; set; }

		protected bool ShowUpgradeIcon { get; set; }

		/// <summary>
		/// The collections are created here so they exist before the Start coroutine or any event
		/// handler runs.
		/// </summary>
		public void Awake()
        {
            mFilteredList = new List<CardData>();
            mPaging = new UIPaging();
            mExemptionList = new Dictionary<EntityId, int>();
            mFilteredFactionIndexes = new List<int>();
        }

		private void OnDeckDeleted()
		{
			UpdateCards (UIPaging.EUpdatePageMode.Refresh);
		}

		/// <summary>
		/// Fills the stack at a slot from mFilteredList. An unknown entry shows its template as a
		/// placeholder with no count. A known card is re-added with its exempted count, but only
		/// when its quantity is above zero; otherwise the stack stays cleared but clickable.
		/// </summary>
		public void DisplayElement(int aPositionIndex, int aElementIndex)
        {
			var lStack = GetStackAt (aPositionIndex);

            if (lStack != null)
            {
				if (!mFilteredList [aElementIndex].Unknown)
				{
					lStack.Clear();

					var lExtraCount = 0;
					// The extra count is the exempted copies for this card id, or 0 when the id is
					// not listed.
					if (mExemptionList.ContainsKey (mFilteredList [aElementIndex].Card.GetId ()))
						lExtraCount = mExemptionList [mFilteredList [aElementIndex].Card.GetId ()];

					lStack.EnableCardNumberVisual(ShowCardQuantity, m_ShowExtras);
					CardData lCardData = mFilteredList[aElementIndex];
					if (lCardData.Card != null)
					{
						if (lCardData.Card.Quantity > 0)
                        	lStack.Add(lCardData.Card, lExtraCount);
					}
				}
				else
				{
					lStack.Unknown (mFilteredList [aElementIndex].Template);
					lStack.EnableCardNumberVisual (false, m_ShowExtras);
				}
                lStack.EnableClicks(true);

                if (m_ShowUpgrades)
                    lStack.UpdateUpgradeDisplay();
            }
        }

		/// <summary>
		/// Clears the stack and turns off its count display and clicks, so an empty slot can't be
		/// used.
		/// </summary>
		public void HideElement(int aPositionIndex)
        {
			var lStack = GetStackAt (aPositionIndex);

            if (lStack != null)
            {
				lStack.Clear();
				lStack.EnableCardNumberVisual(false, false);
				lStack.EnableClicks(false);
            }
        }

        /// <summary>
        /// On a faction's last page, this looks for the next faction not in mFilteredFactionIndexes
        /// and opens its first page. If every later faction is skipped, the index is restored and
        /// the display stays the same.
        /// </summary>
        public void NextPage()
        {
            if (mPaging.IsLast)
            {
                if (mCurrentFactionIndex < (mInventory.FactionCount - 1))
                {
                    int lLastFactionIndex = mCurrentFactionIndex;
                    ++mCurrentFactionIndex;
                    // The loop stops at the final faction even when that faction is skipped, and
                    // the check below then restores the old index. Example: with 4 factions, at
                    // index 1, and 2 and 3 skipped, the loop ends on 3, which is skipped, so the
                    // index goes back to 1.
                    while(mFilteredFactionIndexes.Contains(mCurrentFactionIndex) && mCurrentFactionIndex < (mInventory.FactionCount - 1))
                    {
                        ++mCurrentFactionIndex;
                    }

                    if (!mFilteredFactionIndexes.Contains(mCurrentFactionIndex))
                    {
                        UpdateCards(UIPaging.EUpdatePageMode.First);
                    }
                    else
                    {
                        mCurrentFactionIndex = lLastFactionIndex;
                    }
                }
            }
            else
            {
                // Within the same faction, UIPaging redraws the next page, and the hook lets
                // subclasses react.
                mPaging.Next();
                OnPageChanged();
            }
        }

        /// <summary>
        /// Mirrors NextPage, but the faction it lands on opens on its last page, so paging backward
        /// runs straight through the factions.
        /// </summary>
        public void PreviousPage()
        {
            if (mPaging.IsFirst)
            {
                if (mCurrentFactionIndex > 0)
                {
                    int lLastFactionIndex = mCurrentFactionIndex;
                    --mCurrentFactionIndex;
                    while (mFilteredFactionIndexes.Contains(mCurrentFactionIndex) && mCurrentFactionIndex > 0)
                    {
                        --mCurrentFactionIndex;
                    }

                    if (!mFilteredFactionIndexes.Contains(mCurrentFactionIndex))
                    {
                        UpdateCards(UIPaging.EUpdatePageMode.Last);
                    }
                    else
                    {
                        mCurrentFactionIndex = lLastFactionIndex;
                    }

                }
            }
            else
            {
                mPaging.Previous();
                OnPageChanged();
            }
        }

        /// <summary>
        /// Runs setup over several frames. The inventory must finish initializing before factions
        /// are checked, and Init must run before the first UpdateCards draws into the stacks. The
        /// card event listeners are added only after the first page is shown.
        /// </summary>
        private IEnumerator LoadPages()
        {
            mInventory = new CCardInventory();
            yield return mInventory.InitializeRoutine(m_StackingMode, m_CacheCollection);

            // If no configured faction has inventory cards, -1 remains. UpdateCards then keeps the
            // empty list from Awake, hides every stack and shows the no-card warning.
            mCurrentFactionIndex = -1;
            mIncludeCollection = false;

            yield return null;

            if (mInventory.FactionCount > 0)
            {
                // Factions are checked in inspector order, one per frame, and the first with at
                // least one card is kept.
                for (int i = 0; i < m_FactionInfo.Length; i++)
                {
                    yield return null;
                    List<CardData> lCardData = mInventory.GetInventoryFilteredCards(m_FactionInfo[i].Faction, m_FilterStarterCards);
                    if (lCardData.Count > 0)
                    {
                        mCurrentFactionIndex = i;
                        break;
                    }
                }
            }

            yield return null;

            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnDeckDeleted, new System.Action(OnDeckDeleted));

            // These are set before the first draw so that DisplayElement shows card counts from
            // the first page on.
            ShowCardQuantity = true;
            ShowUpgradeIcon = true;
            Init();

            yield return null;

            UpdateCards(UIPaging.EUpdatePageMode.First);

            yield return null;

            // Every handler below ends in UpdateCards, so they are registered only once the
            // inventory and the first page exist.
            MonoSingleton<EventManager>.Instance.AddListener<CCard>(EGlobalEvent.OnReturnCardInInventory, new System.Action<CCard>(OnReturnCardInInventory));
            MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnExeptionlistClose, new System.Action(OnExeptionlistClose));
            MonoSingleton<EventManager>.Instance.AddListener<CCard>(EGlobalEvent.OnTakeCardFromInventory, new System.Action<CCard>(OnTakeCardFromInventory));
            MonoSingleton<EventManager>.Instance.AddListener<List<CCard>>(EGlobalEvent.OnExeptionlistOpen, new System.Action<List<CCard>>(OnExeptionlistOpen));
            MonoSingleton<EventManager>.Instance.AddListener<CCard>(EGlobalEvent.OnCardTrained, new System.Action<CCard>(OnCardTrained));
            MonoSingleton<EventManager>.Instance.AddListener<CCard>(EGlobalEvent.OnCardSold, new System.Action<CCard>(OnCardSold));
            MonoSingleton<EventManager>.Instance.AddListener<List<CCardInventory.SellCardStruct>>(EGlobalEvent.OnCardsSold, new System.Action<List<CCardInventory.SellCardStruct>>(OnCardsSold));

            // OnStart runs one second after setup finishes, giving subclasses a late hook.
            yield return new WaitForSeconds(1f);
            OnStart();
        }

        public void Start()
        {
            StartCoroutine(LoadPages());
        }

		/// <summary>
		/// Each listener is removed with a new delegate for the same method. This works because C#
		/// delegates built from the same instance method on the same object compare equal.
		/// </summary>
		protected void OnDestroy()
		{
			base.OnDestroy ();
			MonoSingleton<EventManager>.Instance.RemoveListener<CCard>(EGlobalEvent.OnReturnCardInInventory, new System.Action<CCard>(OnReturnCardInInventory));
			MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnExeptionlistClose, new System.Action(OnExeptionlistClose));
			MonoSingleton<EventManager>.Instance.RemoveListener<CCard>(EGlobalEvent.OnTakeCardFromInventory, new System.Action<CCard>(OnTakeCardFromInventory));
			MonoSingleton<EventManager>.Instance.RemoveListener<List<CCard>>(EGlobalEvent.OnExeptionlistOpen, new System.Action<List<CCard>>(OnExeptionlistOpen));
			MonoSingleton<EventManager>.Instance.RemoveListener<CCard>(EGlobalEvent.OnCardTrained, new System.Action<CCard>(OnCardTrained));
			MonoSingleton<EventManager>.Instance.RemoveListener<List<CCardInventory.SellCardStruct>>(EGlobalEvent.OnCardsSold, new System.Action<List<CCardInventory.SellCardStruct>>(OnCardsSold));
			MonoSingleton<EventManager>.Instance.RemoveListener<CCard>(EGlobalEvent.OnCardSold, new System.Action<CCard>(OnCardSold));

			MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnDeckDeleted, new System.Action(OnDeckDeleted));
		}

        /// <summary>
        /// Hook for subclasses, called after each redraw from UpdateCards, NextPage and
        /// PreviousPage.
        /// </summary>
        protected virtual void OnPageChanged()
        {
        }

        protected virtual void OnStart()
        {
        }

		public void Refresh()
		{
			UpdateCards (UIPaging.EUpdatePageMode.Refresh);
		}

        /// <summary>
        /// Rebuilds mFilteredList from the collection or the inventory for the current faction,
        /// sorts it, and has UIPaging redraw in the given mode with the base StackCount as the page
        /// size.
        /// </summary>
        protected void UpdateCards(UIPaging.EUpdatePageMode aMode)
        {
            if (mIncludeCollection)
            {
                if (mCurrentFactionIndex >= 0 && mCurrentFactionIndex < m_FactionInfo.Length)
                    mFilteredList = mInventory.GetCollectionFilteredCards(m_FactionInfo[mCurrentFactionIndex].Faction, m_FilterStarterCards);
            }
            else
            {
                if (mCurrentFactionIndex >= 0 && mCurrentFactionIndex < m_FactionInfo.Length)
                    mFilteredList = mInventory.GetInventoryFilteredCards(m_FactionInfo[mCurrentFactionIndex].Faction, m_FilterStarterCards);
            }

            // Sort order is one fixed template first, then ascending cost, then localized name.
            // For example, costs 3 and 1 put the cost-1 card first, and two cost-2 cards sort by
            // translated name. List.Sort is not stable, so cards equal on every key may swap
            // places between refreshes.
            mFilteredList.Sort(delegate(CardData aCardA, CardData aCardB)
            {
                // force starter card first int row
                if(aCardA.Template.Id.CompareTo("570e62ce002e1f0e000005b7") == 0)
                {
                    return aCardB.Template.Id.CompareTo("570e62ce002e1f0e000005b7") == 0 ? 0 : -1;
                }

                if (aCardB.Template.Id.CompareTo("570e62ce002e1f0e000005b7") == 0)
                {
                    return 1;
                }

                int lCostA_int = aCardA.Template.cost;
                int lCostB_int = aCardB.Template.cost;

                if (lCostA_int > lCostB_int)
                {
                    return 1;
                }
                else if (lCostA_int < lCostB_int)
                {
                    return -1;
                }

                string lCardA_name = ScriptLocalization.Get(aCardA.Template.Name, false, 0);
                string lCardB_name = ScriptLocalization.Get(aCardB.Template.Name, false, 0);
                // A card whose name has no translation sorts before the named cards of the same
                // cost.
                if (lCardA_name == null && lCardB_name == null)
                {
                    return 0;
                }
                else if (lCardA_name == null)
                {
                    return -1;
                }
                else if (lCardB_name == null)
                {
                    return 1;
                }

                return lCardA_name.CompareTo(lCardB_name);
            });

            mPaging.Update(this, mFilteredList.Count, StackCount, aMode);

            OnPageChanged();

            // The warning is shown exactly when the list is empty, including the case where no
            // faction was found.
            if (m_NoCardWarning != null)
                m_NoCardWarning.gameObject.SetActive(mFilteredList.Count <= 0);
        }

        /// <summary>
        /// Removes the sold card, drops all exemption counts, and redraws the current page.
        /// </summary>
        private void OnCardSold(CCard aSoldCard)
        {

            mInventory.RemoveCard(aSoldCard);
            mExemptionList.Clear();
            UpdateCards(UIPaging.EUpdatePageMode.Refresh);
        }

        /// <summary>
        /// The batch version removes each sold card first and then redraws once.
        /// </summary>
        private void OnCardsSold(List<CCardInventory.SellCardStruct> aSoldCards)
        {
            for (int count = 0; count < aSoldCards.Count; count++)
            {
                mInventory.RemoveCard(aSoldCards[count].mCard);
            }
            mExemptionList.Clear();
            UpdateCards(UIPaging.EUpdatePageMode.Refresh);
        }

        /// <summary>
        /// Clearing the counts restores full quantities, and the list goes back to the first page.
        /// </summary>
        private void OnExeptionlistClose()
        {
            mExemptionList.Clear();
            UpdateCards(UIPaging.EUpdatePageMode.First);
        }

        /// <summary>
        /// Rebuilds the counts from the given list, so a card id listed twice gets 2, then shows
        /// the first page.
        /// </summary>
        private void OnExeptionlistOpen(List<CCard> aCardList)
        {
            mExemptionList.Clear();

            for (int count = 0; count < aCardList.Count; count++)
            {
                if (mExemptionList.ContainsKey(aCardList[count].GetId()))
                {
                    mExemptionList[aCardList[count].GetId()]++;
                }
                else
                {
                    mExemptionList.Add(aCardList[count].GetId(), 1);
                }
            }

            UpdateCards(UIPaging.EUpdatePageMode.First);
        }

        /// <summary>
        /// Undoes one take. The count goes down, and the entry is removed at 1, so DisplayElement
        /// falls back to 0 extras.
        /// </summary>
        private void OnReturnCardInInventory(CCard aCard)
        {
            if (mExemptionList.ContainsKey(aCard.GetId()))
            {
                if (mExemptionList[aCard.GetId()] > 1)
                {
                    mExemptionList[aCard.GetId()]--;
                }
                else
                {
                    mExemptionList.Remove(aCard.GetId());
                }
            }

            UpdateCards(UIPaging.EUpdatePageMode.Refresh);
        }

        /// <summary>
        /// Each take adds one exempted copy of the card, starting from 1 for a new id.
        /// </summary>
        private void OnTakeCardFromInventory(CCard aCard)
        {
            if (mExemptionList.ContainsKey(aCard.GetId()))
            {
                mExemptionList[aCard.GetId()]++;
            }
            else
            {
                mExemptionList.Add(aCard.GetId(), 1);
            }

            UpdateCards(UIPaging.EUpdatePageMode.Refresh);
        }

        /// <summary>
        /// The inventory's copy of the card is updated before the redraw, so its upgrade shows on
        /// the current page.
        /// </summary>
        private void OnCardTrained(CCard aUpgradedCard)
        {
            mInventory.UpdateACard(aUpgradedCard);
            UpdateCards(UIPaging.EUpdatePageMode.Refresh);
        }
	}
}

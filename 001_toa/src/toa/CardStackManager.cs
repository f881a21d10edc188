namespace toa
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using com.garrarel.snowstorm.module.entity.component;
	using com.garrarel.snowstorm.toa.module.card.component;
	using FrimaEngine;

	/**
	 * \class 		CardStackManager
	 * \ingroup 	Toa
	 * \brief 		This component manage the class behaviours.
	 */
	public class CardStackManager : UnityBehaviour
	{
		#region Attributes

		[SerializeField]
		private RectTransform m_CanvasTransform;
		[SerializeField]
		private TutorialBlockerParenting m_CardListTutorialBlocker;
		[SerializeField]
		private TutorialBlockerParenting m_UpgradeCardTutorialParenting;
		[SerializeField]
		private CardListener[] m_Listeners;

		[SerializeField]
		protected CardStack[] m_Stacks;

		[SerializeField]
		private Camera m_UiCamera;

		private bool mCanSellCards;
		private bool mCanUpgradeCards;
		private CardItem mDraggedItem;

		[SerializeField]
		protected bool m_ShowUpgrades;

		private Dictionary<CardItem, CardListener> mLookoutTable;

		private bool mCanDragFromStacks = true;

		protected bool mIsInCollectionScreen;

		[SerializeField]
		protected bool m_CacheInUseCards;

		[SerializeField]
		protected bool m_CacheCollection;
		#endregion

		#region Properties

		/**
		 * \brief Get the number of stack of the manager.
		 */
		public int StackCount
		{
			get
			{
				if (m_Stacks != null)
				{
					return m_Stacks.Length;
				}
				return 0;
			}
		}

		public bool ShowUpgrades
		{
			get
			{
				return m_ShowUpgrades;
			}
		}

		public Camera UICamera
		{
			get
			{
				return m_UiCamera;
			}
		}

		#endregion

		#region Public
		/**
		 * \brief Enable or Disable the dragging for the stacks
		 * 
		 * \param[in] aValue boolean value to know if we want to 
		 * enable or disable the dragging.
		 */
		public void EnableDragging(bool aValue)
		{
			mCanDragFromStacks = aValue;
		}

		/**
		 * \brief Register the card in the dictionary for animation to return it on the first listener.
		 * 
		 * \param[inout] aCard the card to register.
		 * \param[inout] aListener the first listener.
		 */
		public void RegisterCard(CardItem aCard, CardListener aListener)
		{
			// A card already in the table keeps its first listener and is not subscribed twice, so
			// its drag handlers fire only once per event.
			if (!mLookoutTable.ContainsKey(aCard))
			{
				// Subscription happens only on first registration; calling SetCardListeners again
				// elsewhere would add the handlers a second time.
				SetCardListeners(aCard);
				mLookoutTable.Add(aCard, aListener);
			}
		}

		public void SetCardListeners(CardItem aCard)
		{
			aCard.OnBeginDrag += OnBeginDragCard;
			aCard.OnDrag += OnDragCard;
			aCard.OnEndDrag += OnEndDragCard;
		}

		public void ShowCardTutorialFinger(bool aCreate = true, GameObject aParent = null)
		{
			if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_INVENTORY_DRAG_CARD)
			{
				MonoSingleton<TutorialManager>.Instance.PlayDragCard(aParent, new Vector3(1.0f, 1.0f, 1.0f), new Vector3(10.8f, 0.0f, 0.0f), 6.0f);
			}
		}
		#endregion

		#region Protected
		/**
		 * \brief Get the stack at index.
		 * 
		 * \param[in] aIndex the index of the stack in the array.
		 * 
		 * \return The stack at index or null if there are not.
		 */
		protected CardStack GetStackAt(int aIndex)
		{
			// Only the upper bound is checked, so a negative index still throws instead of
			// returning null.
			if (m_Stacks != null && m_Stacks.Length > aIndex)
			{
				return m_Stacks[aIndex];
			}
			return null;
		}

		/**
		 * \brief Initialize the stacks and the data bases.
		 */
		protected void Init()
		{
			// The table must exist before listeners are initialised, since they receive this
			// manager and may register cards during their Init.
			mLookoutTable = new Dictionary<CardItem, CardListener>();
			if (m_Stacks != null)
			{
				for (int lIndex = 0; lIndex < m_Stacks.Length; ++lIndex)
				{
					// Each stack is initialised before its events are subscribed, so no drag or
					// select event is routed here before the stack is ready.
					m_Stacks[lIndex].Init();
					m_Stacks[lIndex].OnBeginDrag += OnBeginDragStack;
					m_Stacks[lIndex].OnDrag += OnDragStack;
					m_Stacks[lIndex].OnEndDrag += OnEndDragStack;
					m_Stacks[lIndex].OnSelected += OnStackSelected;
				}
			}
			else
			{
				TLogger.Fail("Can't initialize the stacks because there are none");
			}

			if (m_Listeners != null)
			{
				for (int lIndex = 0; lIndex < m_Listeners.Length; ++lIndex)
				{
					m_Listeners[lIndex].Init(this);
				}
			}

			if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_UPGRADE_CARD)
			{
				m_UpgradeCardTutorialParenting.EnableTutorial();
				MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_TutorialBattle, ETutorialBubble.UPGRADE_SELECT_CARD);
				MonoSingleton<TutorialManager>.Instance.PlayTapFinger(m_UpgradeCardTutorialParenting.GetDisplayedElement(0), Vector3.one, Vector3.zero, 0f);
			}
		}

		protected void OnDestroy()
		{
			// Destroy expects Init to have run: the table, stacks and listeners are dereferenced
			// without null checks.
			base.OnDestroy();
			mLookoutTable.Clear();
			for (int lIndex = 0; lIndex < m_Stacks.Length; ++lIndex)
			{
				m_Stacks[lIndex].Clear();
			}
			m_Stacks = null;
			for (int lIndex = 0; lIndex < m_Listeners.Length; ++lIndex)
			{
				m_Listeners[lIndex].Clear();
			}
			m_Listeners = null;
		}
		#endregion

		#region Pirvate

		/**
		 * \brief When we click on a stack, we open a popup to train or sall the card on top of the stack.
		 * 
		 * \param[inout] aStack, The selected stack.
		 */
		private void OnStackSelected(CardStack aStack)
		{
			// Sell and upgrade are kept mutually exclusive by EnableSell and EnableUpgrade, so at
			// most one popup opens per tap.
			if (mCanSellCards || mCanUpgradeCards)
			{
				PopupBaseCardManage.SCardInfo lCardInfo;
				lCardInfo.mCardTemplate = aStack.Display.Template;
				lCardInfo.mCCard = aStack.Display.Card;
				lCardInfo.mIsShowOnlyFlavorText = mIsInCollectionScreen;

				// The top card is marked seen before the popup opens, whichever mode is active.
				aStack.CardSeen(m_ShowUpgrades);

				MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_CardDrag.ToString());
				if (mCanSellCards)
				{
					MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_CardSell, lCardInfo);
				}
				if (mCanUpgradeCards)
				{
					// The upgrade tutorial step is closed and advanced before the train popup is
					// shown, so the popup opens on the next step.
					if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_UPGRADE_CARD)
					{
						MonoSingleton<DeltaDNAManager>.Instance.SendFTUECompletedStep(EAnalyticTutorialStep.upgradeTapCard);
						m_UpgradeCardTutorialParenting.DisableTutorial();
						MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_TutorialBattle);
						MonoSingleton<TutorialManager>.Instance.NextStep();
					}
					MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_CardTrain, lCardInfo);
				}
			}
		}

		/**
		 * \brief Check if the card is located on a card listener (cache), return true if we change the parent of the card.
		 * \param[in] aCard the dragged card.
		 * \return true if a listener take the card.
		 */
		private bool CheckListener(CardItem aCard, CardStack aStack = null)
		{
			if (m_Listeners != null)
			{
				// Listener hit tests work in screen space, so the card's world position is
				// projected through the UI camera first.
				Vector3 lPosition = m_UiCamera.WorldToScreenPoint(aCard.gameObject.transform.position);
				if (mLookoutTable.ContainsKey(aCard))
				{
					CardListener lListener = mLookoutTable[aCard];
					// A card dropped outside its own listener leaves it; dropped back inside, the
					// drag is cancelled and the card stays put.
					if (!lListener.IsInside(lPosition))
					{
						lListener.CardRemoved(aCard);
						mLookoutTable.Remove(aCard);
					}
					else
					{
						lListener.DragCancelled(aCard);
						return true;
					}
				}
				for (int lIndex = 0; lIndex < m_Listeners.Length; lIndex++)
				{
					// During the thumb drag tutorial step no listener may take a card, so the drop
					// falls through and the card is destroyed.
					if (m_Listeners[lIndex].IsInside(lPosition) && MonoSingleton<TutorialManager>.Instance.Step != TutorialManager.ETutorialStep.STEP_INVENTORY_DRAG_THUMB && m_Listeners[lIndex].CanTakeCard(aCard))
					{
						// The listener receives a fresh copy rather than the dragged item, which
						// is then destroyed; the copy is what the table tracks.
						CardItem lNewCard = CardItem.Create();
						lNewCard.SetCard(aCard.Card, true);
						mLookoutTable.Add(lNewCard, m_Listeners[lIndex]);
						m_Listeners[lIndex].TakeCard(lNewCard);
						EnableCardDragging(lNewCard);
						Destroy(aCard.gameObject);
						return true;
					}
				}
			}
			// Whenever no listener takes the card, the dragged object is destroyed here, so
			// callers must not touch it afterwards.
			Destroy(aCard.gameObject);
			return false;
		}
		#region TUTORIAL

		public void DisableTutorialBlocker()
		{
			m_CardListTutorialBlocker.DisableTutorial();
		}

		private void EnableCardDragging(CardItem aCard)
		{
			// The Draggable flag guards against subscribing the drag handlers to the same card
			// twice.
			if (!aCard.Draggable)
			{
				aCard.Draggable = true;
				SetCardListeners(aCard);
			}
		}
		#endregion
		#region EVENT

		/**
		 * \brief When we enable the sell, we automatically desable the upgrade.
		 * 
		 * \param[in] aValue, when true we enable the sell, false we disable the sell.
		 */
		public void EnableSell(bool aValue)
		{
			mCanSellCards = aValue;
			if (aValue)
			{
				mCanUpgradeCards = false;
			}
		}

		public void EnableTutorialBlocker()
		{
			m_CardListTutorialBlocker.EnableTutorial();
			ShowCardTutorialFinger(true, m_CardListTutorialBlocker.GetDisplayedElement(0));
		}

		/**
		 * \brief When we enable the upgrade, we automatically desable the sell.
		 * 
		 * \param[in] aValue, when true we enable the upgrade, false we disable the upgrade.
		 */
		public void EnableUpgrade(bool aValue)
		{
			mCanUpgradeCards = aValue;
			if (aValue)
			{
				mCanSellCards = false;
			}
		}

		/**
		 * \brief Begin Drag a card item.
		 * 
		 * \remarks If the card exist in the lookout table, it calls the listener method.
		 * 
		 * \param[inout] aCard the selected card item. 
		 */
		private void OnBeginDragCard(CardItem aCard)
		{
			if (mLookoutTable.ContainsKey(aCard))
			{
				mLookoutTable[aCard].InitDrag(aCard);
			}
		}

		private void OnBeginDragStack(CardStack aStack)
		{
			if (mCanDragFromStacks)
			{
				// An empty stack yields null, and the drag is cancelled so no item is created and
				// later drag events find nothing to move.
				CCard lCard = aStack.Pop(true);
				if (lCard != null)
				{
					aStack.CardSeen(m_ShowUpgrades);

					MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_CardDrag.ToString());

					mDraggedItem = CardItem.Create();
					// The stack drives this item through OnDragStack, so the item's own drag
					// handling stays off.
					mDraggedItem.Draggable = false;
					mDraggedItem.SetCard(lCard, true);
					mDraggedItem.SetMode(ECardMode.Card);
					mDraggedItem.transform.SetParent(m_CanvasTransform);
					mDraggedItem.transform.localScale = Vector3.one;
					if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_INVENTORY_DRAG_CARD)
					{
						MonoSingleton<TutorialManager>.Instance.HideDragFinger();
					}
				}
				else
				{
					aStack.CancelDrag();
				}
			}
			else
			{
				aStack.CancelDrag();
			}
		}

		/**
		 * \brief Dragging the object.
		 * 
		 * \remarks If the card exist in the lookout table, it calls the listener method.
		 * 
		 * \param[inout] aCard the selected card item. 
		 */
		private void OnDragCard(CardItem aCard)
		{
			bool lStatus = true;
			if (mLookoutTable.ContainsKey(aCard))
			{
				lStatus = mLookoutTable[aCard].CanDrag(aCard);
			}
			if (lStatus)
			{
				aCard.transform.SetParent(m_CanvasTransform);
                Vector3 lPosition = m_UiCamera.ScreenToWorldPoint(Input.mousePosition);
                // The card is placed 5 units in front of this object on z so it draws over the
                // stacks while dragged.
                lPosition.z = this.transform.position.z - 5.0f;
                aCard.transform.position = lPosition;
                aCard.transform.localScale = Vector3.one;
				if (m_Listeners != null)
				{
					for (int lIndex = 0; lIndex < m_Listeners.Length; lIndex++)
					{
						m_Listeners[lIndex].Drag(aCard, Input.mousePosition);
					}
				}
			}
		}

		private void OnDragStack(CardStack aStack)
		{
			if (mCanDragFromStacks)
			{
				aStack.CardSeen(m_ShowUpgrades);
                Vector3 lPosition = m_UiCamera.ScreenToWorldPoint(Input.mousePosition);
                lPosition.z = this.transform.position.z - 5.0f;
                // mDraggedItem is only set when a begin drag from a stack succeeded; a drag on an
                // empty stack reaches here with a stale or null item.
                mDraggedItem.transform.position = lPosition;
				mDraggedItem.transform.localScale = Vector3.one;
				if (m_Listeners != null)
				{
					for (int lIndex = 0; lIndex < m_Listeners.Length; lIndex++)
					{
						m_Listeners[lIndex].Drag(mDraggedItem, Input.mousePosition);
					}
				}
			}
		}

		/**
		 * \brief End Drag a card item.
		 * 
		 * \remarks If the card exist in the lookout table, it calls the listener method.
		 * 
		 * \param[inout] aCard the selected card item. 
		 */
		private void OnEndDragCard(CardItem aCard)
		{
			if (mLookoutTable.ContainsKey(aCard))
			{
				mLookoutTable[aCard].EndDrag(aCard);
			}
			// The listener is told the drag ended before CheckListener, which may remove the card
			// from the table or destroy it.
			CheckListener(aCard);
		}

		private void OnEndDragStack(CardStack aStack)
		{
			if (mCanDragFromStacks)
			{
				// CheckListener destroys mDraggedItem when no listener takes it, so the card is
				// read back for Push before the Destroy that follows.
				if (!CheckListener(mDraggedItem, aStack))
				{
					aStack.Push(mDraggedItem.Card, true);
					Destroy(mDraggedItem.gameObject);
					if (MonoSingleton<TutorialManager>.Instance.IsInTutorial)
					{
						ShowCardTutorialFinger(false, m_CardListTutorialBlocker.GetDisplayedElement(0));
					}
				}
				else
				{
					// On a successful drop the card template is recorded as seen once; duplicates
					// are skipped.
					List<string> lSeenCardList = MonoSingleton<DataManager>.Instance.GetCardTemplateListSeen();
					if (lSeenCardList.Contains(mDraggedItem.Template.Id) == false)
					{
						MonoSingleton<DataManager>.Instance.UpdateCardListSeenStatus(mDraggedItem.Template.Id);
					}
				}
				aStack.CardSeen(m_ShowUpgrades);
			}
		}

		#endregion
		#endregion
	}
}

/*
 * Shows the deck being edited as a vertical list of thumbnail CardItems inside a DynamicScroller,
 * and acts as the drop target that moves cards between the deck and the inventory.
 * LoadCardsInScroller must run first: it binds the DeckUI, builds one item per deck card,
 * registers each item with the shared stack manager and lays them out. Drags pass through
 * InitDrag, CanDrag and Drag, then end in EndDrag or DragCancelled. TakeCard and CardRemoved
 * update the deck, the DeckBuilder counters and the global events, then re-sort and relay the
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using com.garrarel.snowstorm.toa.module.card.component;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValsaLin.Games.Toa;
using FrimaEngine;

namespace toa
{
    public class CardsContainer : CardListener
    {
        [SerializeField]
        private DeckBuilder m_DeckBuilder;
        [SerializeField]
        private InputField m_DeckNameEdit;
        [SerializeField]
        private GameObject m_ScrollRectContent;

        /// <summary>
        /// Size of one list row, read once from the content prefab; Vector2.zero means it has not
        /// been measured yet.
        /// </summary>
        private Vector2 mDeckPrefabSize;

        [SerializeField]
        private GameObject m_ContentPrefab;
        [SerializeField]
        public TextMeshProUGUI m_TextNumberOfCards;
        [SerializeField]
        private DynamicScroller m_DynamicScroller;
        [SerializeField]
        private GameObject[] m_ThumbnailCardAnchor;
        /// <summary>
        /// Horizontal pointer travel, in screen pixels, needed before a drag started inside the
        /// list counts as valid.
        /// </summary>
        [SerializeField]
        private float m_DragThreshold;

        private DeckUI mDeck;

        /// <summary>
        /// Pointer position when the current drag began inside the list; z holds the dragged card's
        /// depth.
        /// </summary>
        private Vector3 mOldDragPosition = Vector3.zero;
        /// <summary>
        /// Set once a drag has passed the direction and distance test in CanDrag, and reset by
        /// InitDrag.
        /// </summary>
        private bool mIsValidDrag;

        /// <summary>
        /// Items currently shown; after each refresh their order matches their on-screen rows.
        /// </summary>
        private List<CardItem> mCardItemList;

        public void Awake()
        {
            mOldDragPosition = new Vector3();
            mCardItemList = new List<CardItem>();
        }

        /// <summary>
        /// Training any card refreshes the level shown on every item, not only the trained one.
        /// </summary>
        private void OnCardTrained(CCard aCard)
        {
            for (int i = 0; i < mCardItemList.Count; i++)
            {
                mCardItemList[i].RefreshLevel();
            }
        }


        /// <summary>
        /// Inside the list, a drag is allowed only once the movement is mostly horizontal and
        /// beyond the threshold. With a threshold of 20, moving 30 pixels sideways and 10 down
        /// passes, while moving 30 down and 10 sideways does not. Once a drag is valid, or while
        /// the pointer is outside the list, it is allowed at once. The first valid drag also hides
        /// the tutorial's thumbnail hint and plays the drag sound.
        /// </summary>
        public override bool CanDrag(CardItem aCard)
        {
            if (mIsValidDrag == false && IsInside(Input.mousePosition))
            {
                float tXDiff = Mathf.Abs((mOldDragPosition.x - Input.mousePosition.x));
                float tYDiff = Mathf.Abs((mOldDragPosition.y - Input.mousePosition.y));

                if (tXDiff > tYDiff && tXDiff > m_DragThreshold)
                {
                    mIsValidDrag = true;

                    if (aCard.IsAThumbnail && MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_INVENTORY_DRAG_THUMB)
                    {
                        MonoSingleton<TutorialManager>.Instance.HideDragThumb();
                    }

                    MonoSingleton<FrimaEngine.AudioManager>.Instance.PlaySound(ESfx.SFX_CardDrag.ToString());

                    return true;
                }
                return false;
            }
            else
            {
                return true;
            }

        }

        public DynamicScroller GetScroller()
        {
            return m_DynamicScroller;
        }

        public void OnEditDeckName()
        {
            m_DeckNameEdit.Select();
        }

        public void OnEndEditDeckName()
        {
            // Writes the name back to the deck only when it changed.
            if (m_DeckNameEdit.text != mDeck.DeckName)
            {
                mDeck.DeckName = m_DeckNameEdit.text;
            }
        }

        /// <summary>
        /// Refuses any card once the deck is full, before the base class rules are checked.
        /// </summary>
        public override bool CanTakeCard(CardItem aCard)
        {
            return HaveSpaceInDeck() && base.CanTakeCard(aCard);
        }

        /// <summary>
        /// Undoes TakeCard: the deck and the DeckBuilder count drop, the inventory is told the card
        /// came back, and the item is destroyed before the remaining rows are relaid.
        /// </summary>
        public override void CardRemoved(CardItem aCard)
        {
            mDeck.RemoveCard(aCard.Card);
            m_DeckBuilder.DecreaseCardAmount(aCard.Card);
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnReturnCardInInventory, aCard.Card);
            mCardItemList.Remove(aCard);
            Destroy(aCard.gameObject);
            RefreshScroller();
        }

        /// <summary>
        /// Empties the scroller and the item list so LoadCardsInScroller can rebuild from scratch;
        /// mCardItemList is null until Awake has run.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            for (int i = 0; i < m_ScrollRectContent.GetChildren().Count; i++)
            {
                Destroy(m_ScrollRectContent.GetChild(i));
            }
            m_DynamicScroller.Clear();

            mCardItemList?.Clear();
        }

        /// <summary>
        /// Scrolling stops while dragging. The item shows as a thumbnail while it is over the list
        /// and as a full card elsewhere.
        /// </summary>
        public override void Drag(CardItem aCard, Vector3 aPosition)
        {
            m_DynamicScroller.StopScrolling();

            if (IsInside(aPosition))
            {
                if (aCard.IsACard)
                {
                    aCard.SetMode(ECardMode.ToThumb);
                }
            }
            else
            {
                if (aCard.IsAThumbnail)
                {
                    aCard.SetMode(ECardMode.ToCard);
                }
            }
        }

        /// <summary>
        /// Only a drag that passed CanDrag's test can have moved items out of place, so only then
        /// are the rows relaid and the tutorial's thumbnail hint shown again.
        /// </summary>
        public override void DragCancelled(CardItem aCard)
        {
            if (mIsValidDrag)
            {
                RefreshCardList();
                if (MonoSingleton<TutorialManager>.Instance.Step == TutorialManager.ETutorialStep.STEP_INVENTORY_DRAG_THUMB)
                {
                    m_DeckBuilder.RedisplayThumbTutorial();
                }
            }
        }

        /// <summary>
        /// Reparents every item to the scroll content and stacks the rows downward, each centred in
        /// its slot. With a row height of 100, item 0 sits at y -50 and item 2 at y -250.
        /// </summary>
        private void RefreshCardList()
        {
            if (mDeckPrefabSize == Vector2.zero)
            {
                RectTransform tContentRect = m_ContentPrefab.GetComponent<RectTransform>();
                mDeckPrefabSize = new Vector2(tContentRect.rect.width, tContentRect.rect.height);
            }
            int i;
            for (i = 0; i < mCardItemList.Count; i++)
            {
                mCardItemList[i].transform.SetParent(m_ScrollRectContent.transform);
                mCardItemList[i].transform.localPosition = new Vector3(0f, -(mDeckPrefabSize.y / 2f + i * mDeckPrefabSize.y));
                mCardItemList[i].transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// The count must be strictly below the limit, so a deck holding exactly the limit has no
        /// space.
        /// </summary>
        public bool HaveSpaceInDeck()
        {
            return mDeck.NumberOfCardsInDeck < MonoSingleton<ParameterManager>.Instance.GetNumberOfCardsInDeck();
        }

        /// <summary>
        /// Records the start point for CanDrag's test, and cancels a drag that starts outside the
        /// list. mIsValidDrag is reset either way, so each drag is tested anew.
        /// </summary>
        public override void InitDrag(CardItem aCard)
        {
            if (IsInside(Input.mousePosition))
            {
                mOldDragPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                mOldDragPosition.z = aCard.transform.position.z;
            }
            else
            {
                aCard.CancelDrag();
            }

            mIsValidDrag = false;
        }


        /// <summary>
        /// Orders cards with one fixed template id always first, then lower cost first, then by
        /// localized name, with a missing name placed before any name. Cards that share a template
        /// compare equal. The CardItem overload below applies the same rules, so the order from the
        /// first load and from later refreshes agrees.
        /// </summary>
        private void SortCardList(List<CCard> aCardList)
        {
            aCardList.Sort((CCard aCardA, CCard aCardB) =>
            {
                if (aCardA.TCard.Id == aCardB.TCard.Id) return 0;
                if (aCardA.TCard.Id.CompareTo("570e62ce002e1f0e000005b7") == 0) return -1;
                if (aCardB.TCard.Id.CompareTo("570e62ce002e1f0e000005b7") == 0) return 1;

                if (aCardA.Cost > aCardB.Cost) return 1;
                else if (aCardB.Cost > aCardA.Cost) return -1;

                string tNameA = I2.Loc.ScriptLocalization.Get(aCardA.TCard.nameLocId);
                string tNameB = I2.Loc.ScriptLocalization.Get(aCardB.TCard.nameLocId);
                if (tNameA == null && tNameB == null)
                {
                    return 0;
                }
                else if (tNameA == null)
                {
                    return -1;
                }
                else if (tNameB == null)

                {
                    return 1;
                }

                return tNameA.CompareTo(tNameB);
            });
        }

        private void SortCardList(List<CardItem> aCardList)
        {
            aCardList.Sort((CardItem aCardA, CardItem aCardB) =>
            {
                if (aCardA.Card.TCard.Id == aCardB.Card.TCard.Id) return 0;
                if (aCardA.Card.TCard.Id.CompareTo("570e62ce002e1f0e000005b7") == 0) return -1;
                if (aCardB.Card.TCard.Id.CompareTo("570e62ce002e1f0e000005b7") == 0) return 1;

                if (aCardA.Card.Cost > aCardB.Card.Cost) return 1;
                else if (aCardB.Card.Cost > aCardA.Card.Cost) return -1;

                string tNameA = I2.Loc.ScriptLocalization.Get(aCardA.Card.TCard.nameLocId);
                string tNameB = I2.Loc.ScriptLocalization.Get(aCardB.Card.TCard.nameLocId);
                if (tNameA == null && tNameB == null)
                {
                    return 0;
                }
                else if (tNameA == null)
                {
                    return -1;
                }
                else if (tNameB == null)

                {
                    return 1;
                }

                return tNameA.CompareTo(tNameB);
            });
        }

        /// <summary>
        /// Syncs the name field and the count label, and allows dragging from the inventory only
        /// while the deck has room.
        /// </summary>
        private void UpdateDeckEditableContainer()
        {
            UpdateDeckName();
            UpdateNumberOfCards();
            m_DeckBuilder.EnableInventoryDragging(HaveSpaceInDeck());
        }

        private void UpdateDeckName()
        {
            m_DeckNameEdit.text = mDeck.DeckName;
        }

        private void UpdateNumberOfCards()
        {
            // With 12 cards and a limit of 30, the label reads 12/30.
            m_TextNumberOfCards.text = mDeck.NumberOfCardsInDeck + "/" + MonoSingleton<ParameterManager>.Instance.GetNumberOfCardsInDeck();
        }

        /// <summary>
        /// Restores the scrolling that Drag stopped.
        /// </summary>
        public override void EndDrag(CardItem aCard)
        {
            m_DynamicScroller.ResumeScrolling();
        }

        /// <summary>
        /// Adds a dropped item as a thumbnail and rebuilds the list around it.
        /// </summary>
        public void RefreshScroller(CardItem aCard)
        {
            aCard.SetMode(ECardMode.Thumb);
            mCardItemList.Add(aCard);
            RefreshScroller();
        }

        /// <summary>
        /// Resizes the scroller to the item count, sorts, relays the rows and refreshes the deck
        /// header and drag permission. Sorting must come before relaying because row positions
        /// follow list order.
        /// </summary>
        public void RefreshScroller()
        {
            m_DynamicScroller.Resize(mCardItemList.Count);
            SortCardList(mCardItemList);
            RefreshCardList();
            UpdateDeckEditableContainer();
        }

        /// <summary>
        /// Rebuilds the list for a deck. It clears old items, sorts the list returned by CardList
        /// in place, and creates one draggable thumbnail per card, each registered with the stack
        /// manager. The OnExeptionlistOpen event carries the card list; it is skipped for an empty
        /// deck or when aUpdateInventoryStack is false.
        /// </summary>
        public void LoadCardsInScroller(DeckUI aDeck, bool aUpdateInventoryStack = true)
        {
            Clear();

            this.mDeck = aDeck;

            List<CCard> tCardList = mDeck.CardList;

            m_DynamicScroller.Resize(tCardList.Count);
            SortCardList(tCardList);
            for (int i = 0; i < tCardList.Count; i++)
            {
                CardItem tCardItem = CardItem.Create();
                tCardItem.SetCard(tCardList[i], false);
                tCardItem.SetMode(ECardMode.Thumb);
                tCardItem.Draggable = true;
                if (mDeckPrefabSize == Vector2.zero)
                {
                    RectTransform tContentRect = m_ContentPrefab.GetComponent<RectTransform>();
                    mDeckPrefabSize = new Vector2(tContentRect.rect.width, tContentRect.rect.height);
                }

                mStackManagerRef.RegisterCard(tCardItem, this);
                tCardItem.transform.SetParent(m_ScrollRectContent.transform);
                tCardItem.transform.localPosition = new Vector3(0f, -(mDeckPrefabSize.y / 2f + i * mDeckPrefabSize.y));
                tCardItem.transform.localScale = Vector3.one;
                m_DynamicScroller.AddContent(tCardItem.gameObject);
                mCardItemList.Add(tCardItem);
            }

            if (tCardList.Count > 0 && aUpdateInventoryStack) MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnExeptionlistOpen, tCardList);

            UpdateDeckEditableContainer();
        }

        /// <summary>
        /// Saves the deck, announces leaving the deck creator and closing the exception list, then
        /// returns the builder to inventory mode.
        /// </summary>
        public void OnSave()
        {
            mDeck.Save();
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnDeckCreatorLeft);
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnExeptionlistClose);
            m_DeckBuilder.SetDeckBuilderMode(DeckBuilder.EDeckBuilderMode.INVENTORY);
        }

        /// <summary>
        /// Showing subscribes to training events and hiding unsubscribes, so shown levels only
        /// follow training while the list is visible.
        /// </summary>
        public void Show(bool aIsShow)
        {
            gameObject.SetActive(aIsShow);

            if (aIsShow)
            {
                MonoSingleton<EventManager>.Instance.AddListener<CCard>(EGlobalEvent.OnCardTrained, OnCardTrained);
            }
            else
            {
                MonoSingleton<EventManager>.Instance.RemoveListener<CCard>(EGlobalEvent.OnCardTrained, OnCardTrained);
            }
        }

        /// <summary>
        /// Adds the card to the deck, tells the inventory it was taken, raises the DeckBuilder
        /// count, then places the item in the list.
        /// </summary>
        public override void TakeCard(CardItem aDroppedCard)
        {
            mDeck.AddCard(aDroppedCard.Card);
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnTakeCardFromInventory, aDroppedCard.Card);
            m_DeckBuilder.IncreaseCardAmount(aDroppedCard.Card);
            RefreshScroller(aDroppedCard);
        }
    }
}

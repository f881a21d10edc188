/*
 * Holds one card entry, a CCard with a quantity, and shows it through a CardItem that Init
 * creates. Init must run before most other methods, since they read the display's visual state
 * without a null check. Push, PushRange, Add and Pop set a dirty flag, and UpdateDisplay rebuilds
 * the card view only when that flag is set, then refreshes the counter badge. Mouse callbacks turn
 * a press, movement past a small threshold and a release into drag events, plus a selection event.
 * The badge shows either owned copies against the rarity's deck limit, or the copies left after a
 * filtered quantity.
 */
using UnityEngine;
using System;

using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card.component.data;

using FrimaEngine;
using allalor.common.patterns;
using com.garrarel.snowstorm.template;
using TMPro;

namespace toa
{
    public class CardStack : UnityBehaviour
	{
        public delegate void CardStackDelegate(CardStack aStack);

        public event CardStackDelegate OnBeginDrag;
        public event CardStackDelegate OnDrag;
        public event CardStackDelegate OnEndDrag;
        public event CardStackDelegate OnSelected;

        /// <summary>
        /// When false, UpdateCardCounter never switches to the maxed badge, even if the filtered
        /// quantity reaches the rarity limit.
        /// </summary>
        [SerializeField]
        private bool m_CheckMaximum = true;
        /// <summary>
        /// Makes the mouse down, drag and up handlers return at once; OnMouseUpAsButton does not
        /// check it, so selection can still fire.
        /// </summary>
        [SerializeField]
        private bool m_LockDragging = false;
        [SerializeField]
        private ImageIgloo m_CardNumberImage = null;
        [SerializeField]
        private TextMeshProUGUI m_CardNumberText = null;
        [SerializeField]
        private Color32 m_OverLimitColor;

        private CCard mCard = null;
        private bool mClickEnabled = false;
        /// <summary>
        /// Set by every change to the held card; UpdateDisplay calls SetCard only while it is set,
        /// then clears it, so repeated refreshes do not reinitialize the card view.
        /// </summary>
        private bool mDirty = false;
        private CardItem mDisplay = null;
        private bool mIsDragging = false;
        /// <summary>
        /// Set by UpdateCardCounter when no copies remain after filtering; while true, OnMouseDrag
        /// cannot start a drag.
        /// </summary>
        private bool mIsEmpty = false;
        private bool mIsShownCardNumber = false;
        /// <summary>
        /// Screen mouse position captured on press, used as the origin for the drag distance
        /// threshold.
        /// </summary>
        private Vector3 mOriginalPosition = Vector3.zero;
        /// <summary>
        /// Copies subtracted from the quantity in the non-extra badge, e.g. quantity 3 with 1
        /// filtered shows "x2".
        /// </summary>
        private int mQuantityCardFiltered = 0;
        private bool mShowExtra = false;

        public CCard Card
        {
            get { return mCard; }
        }

        public CardItem Display
        {
            get { return mDisplay; }
        }

        public bool IsNew
        {
            get;
            set;
        }

        /// <summary>
        /// Add a card to the stack
        /// </summary>
        /// <param name="aCard"></param>
        /// <returns></returns>
        public void Add(CCard aCard, int aQuantityFiltered)
        {
            // Only an Empty or Normal display accepts a card, and a null card is ignored; in both
            // cases nothing changes.
            if (mDisplay != null && (mDisplay.VisualState == ECardDisplay.Empty || mDisplay.VisualState == ECardDisplay.Normal))
            {
                if (aCard != null)
                {
                    //Get Template Cards Seen
                    var _TemplateSeen = MonoSingleton<DataManager>.Instance.GetCardTemplateListSeen();

                    // The new flag is computed before UpdateDisplay so that SetCard receives it
                    // for the new tag.
                    IsNew = !_TemplateSeen.Contains(aCard.TCard.Id);
                    mCard = aCard;
                    mDirty = true;

                    mQuantityCardFiltered = aQuantityFiltered;

                    UpdateDisplay();
                }
            }
        }

        /// <summary>
        /// Clearing the flag means the next release raises no OnEndDrag, and the next drag must
        /// pass the distance check again.
        /// </summary>
        public void CancelDrag()
        {
            mIsDragging = false;
        }

        /// <summary>
        /// Allow the stack to inform his card that it has been seen.
        /// </summary>
        public void CardSeen(bool aShowUpgradeIcon)
        {
            // Clears the local new flag and records the template id as seen in the data manager,
            // so a later Add or Push sees it as known.
            if (IsNew == true)
                IsNew = false;

            if (mDisplay != null)
            {
                mDisplay.CardSeen(aShowUpgradeIcon);
                MonoSingleton<DataManager>.Instance.UpdateCardListSeenStatus(mDisplay.Template.Id);
            }
        }

        /// <summary>
        /// Allow the stack to clear all its content.
        /// </summary>
        public void Clear()
        {
            // Drops the held card and resets the view to mode None and Normal without calling
            // UpdateDisplay, so the counter text is left as it was.
            mCard = null;

            if (mDisplay != null)
            {
                mDisplay.SetMode(ECardMode.None);
                mDisplay.Normal();
            }
        }

        /// <summary>
        /// Allow the stack to have the visual state : "Disabled" unless it is already in "Disabled" or "Unknown" visual state.
        /// </summary>
        public void Disable()
        {
            // Disabled and Unknown are both kept, so an unknown card never turns disabled.
            if (!(mDisplay.VisualState == ECardDisplay.Disabled || mDisplay.VisualState == ECardDisplay.Unknown))
            {
                mDisplay.Disabled();
            }
        }

        /// <summary>
        /// This methode set the visibility of the sprite which is containing the number of the cards
        /// </summary>
        /// <param name="aValue"></param>
        public void EnableCardNumberVisual(bool aValue, bool aShowExtras = false)
        {
            // Stored so UpdateCardCounter knows whether to draw the badge and which format to use.
            mIsShownCardNumber = aValue;
            mShowExtra = aShowExtras;
            m_CardNumberImage.gameObject.SetActive(aValue);
            m_CardNumberText.gameObject.SetActive(aValue);
        }

        /// <summary>
        /// Enable or disable events when the stack is pressed
        /// </summary>
        /// <param name="aEnable"></param>
        public void EnableClicks(bool aEnable)
        {
            mClickEnabled = aEnable;
        }

        /// <summary>
        /// Return a stack in the "Disabled" visual state to Normal and refresh its display.
        /// </summary>
        public void Enabled()
        {
            // Only a Disabled display is restored; setting the dirty flag forces SetCard to redraw
            // the card view after Normal.
            if (mDisplay.VisualState == ECardDisplay.Disabled)
            {
                mDisplay.Normal();
                mDirty = true;
                UpdateDisplay();
            }
        }

        /// <summary>
        /// Initialize the stack
        /// </summary>
        public void Init()
        {
            mCard = null;
            mDirty = true;
            mIsDragging = false;
            IsNew = false;

            // Instantiates the card prefab and parents it with an identity local transform so it
            // sits exactly on the stack. It stays non-draggable because the stack raises the drag
            // events itself.
            mDisplay = CardItem.Create();
            mDisplay.gameObject.transform.SetParent(gameObject.transform);
            mDisplay.gameObject.transform.localPosition = Vector3.zero;
            mDisplay.gameObject.transform.localScale = Vector3.one;
            mDisplay.gameObject.transform.localRotation = Quaternion.identity;
            mDisplay.Draggable = false;
        }

        /// <summary>
        /// Allow the stack to have the visual state : "Maxed" unless it is already in "Maxed" or "Unknown" visual state.
        /// </summary>
        public void Maxed()
        {
            // Once Maxed, Add, Push, PushRange, Pop and UpdateDisplay stop acting, since they
            // require Empty or Normal; Enabled does not restore it.
            if (mDisplay.VisualState != ECardDisplay.Maxed && mDisplay.VisualState != ECardDisplay.Unknown)
            {
                mDisplay.Maxed();
            }
        }

        /// <summary>
        /// Event OnMouseDown()
        /// This method take care to do the correct operation for "OnMouseDown".
        /// </summary>
        public void OnMouseDown()
        {
            if(m_LockDragging == true)
            {
				return;
            }

            mOriginalPosition = Input.mousePosition;
        }

        /// <summary>
        /// Event OnMouseDrag
        /// This method take care to do the correct operation for "OnMouseDrag".
        /// </summary>
        public void OnMouseDrag()
        {
            if (m_LockDragging == true)
            {
                return;
            }

            // A drag starts only if not already dragging, the view is Normal with copies left, and
            // the mouse moved more than 5 pixels since the press. For example, from (100,100) to
            // (103,104) the distance is exactly 5, so no drag starts yet.
            if (mIsDragging == false && mDisplay.VisualState == ECardDisplay.Normal && mIsEmpty == false && Vector3.Distance(mOriginalPosition, Input.mousePosition) > 5.0f)
            {
                mIsDragging = true;

                if (OnBeginDrag != null)
                {
                    OnBeginDrag(this);
                }
            }

            // Runs on the same frame the drag begins too, so listeners get OnDrag right after
            // OnBeginDrag.
            if (mIsDragging == true)
            {
                if (OnDrag != null)
                {
                    OnDrag(this);
                }
            }
        }

        /// <summary>
        /// Event OnMouseUp
        /// This method take care to do the correct operation for "OnMouseUp".
        /// </summary>
        public void OnMouseUp()
        {
            if (m_LockDragging == true)
            {
                return;
            }

            if (mIsDragging == true)
            {
                mIsDragging = false;

                if (OnEndDrag != null)
                {
                    OnEndDrag(this);
                }
            }
        }

        /// <summary>
        /// Event OnMouseUpAsButton
        /// This method take care to do the correct operation for "OnMouseUpAsButton".
        /// </summary>
        public void OnMouseUpAsButton()
        {
            // Selection needs clicks enabled by EnableClicks and no drag in progress.
            if (mIsDragging == false)
            {
                if (mClickEnabled == true)
                {
                    if (OnSelected != null)
                    {
                        OnSelected(this);
                    }
                }
            }
        }

        /// <summary>
        /// Allow the stack to return the card it contains
        /// </summary>
        /// <returns></returns>
        public CCard Pop(bool aRefresh = true)
        {
            // Returns the held card while it has copies, otherwise null. The card stays held here;
            // only the dirty flag and an optional refresh change.
            CCard lCard = null;

            if (mDisplay.VisualState == ECardDisplay.Empty || mDisplay.VisualState == ECardDisplay.Normal)
            {
                if (mCard != null)
                {
                    // A held card with zero copies yields null and does not mark the stack dirty.
                    if (mCard.Quantity > 0)
                    {
                        lCard = mCard;
                        mDirty = true;

                        if (aRefresh == true)
                        {
                            UpdateDisplay();
                        }
                    }
                }
            }
            else
            {
                TLogger.Fail("Can't remove cards from this stack (" + mDisplay.VisualState.ToString() + ")");
            }

            return lCard;
        }

        /// <summary>
        /// Allow the stack to add a card to it.
        /// </summary>
        /// <param name="aCard"></param>
        public void Push(CCard aCard, bool aRefresh = true)
        {
            // Replaces any held card outright rather than merging quantities; a null card makes
            // the next refresh show the Empty state.
            if (mDisplay.VisualState == ECardDisplay.Empty || mDisplay.VisualState == ECardDisplay.Normal)
            {
                mCard = aCard;
                mDirty = true;

                if (aRefresh == true)
                {
                    UpdateDisplay();
                }
            }
            else
            {
                TLogger.Fail("Can't add cards in this stack (" + mDisplay.VisualState.ToString() + ")");
            }
        }

        /// <summary>
        /// Allow the stack to add a card to it.
        /// </summary>
        /// <param name="aCardData"></param>
        public void PushRange(CardData aCardData, bool aRefresh = true)
        {
            if (mDisplay.VisualState == ECardDisplay.Empty || mDisplay.VisualState == ECardDisplay.Normal)
            {
                // Only the card of aCardData is used, and a null card leaves the stack unchanged.
                if (aCardData.Card != null)
                {
                    mCard = aCardData.Card;
                    mDirty = true;

                    if (aRefresh == true)
                    {
                        UpdateDisplay();
                    }
                }
            }
            else
            {
                TLogger.Fail("Can't add cards in this stack (" + mDisplay.VisualState.ToString() + ")");
            }
        }

        public void ResetDisplay()
        {
            // Throws when no card is held. Passes IsNew as SetCard's new flag and keeps the card
            // reference in the display.
            if (mCard.Quantity > 0)
            {
                mDisplay.SetCard(mCard, IsNew, true);
            }
        }

        /// <summary>
        /// Set that the card is unknow.
        /// </summary>
        public void Unknown(TCard aCard)
        {
            // Clearing the card first makes UpdateDisplay show Empty, if the view was Empty or
            // Normal. The template SetCard then switches the view to the Unknown state at level 1
            // and clears the display's card reference.
            mCard = null;

            UpdateDisplay();
            mDisplay.SetCard(aCard, true, 1);
        }

        public void UpdateDisplay()
        {
            // In Disabled, Maxed or Unknown nothing is redrawn and the dirty flag stays set until
            // a later refresh in an accepted state.
            if (mDisplay.VisualState == ECardDisplay.Empty || mDisplay.VisualState == ECardDisplay.Normal)
            {
                if (mCard != null)
                {
                    if (mCard.Quantity > 0)
                    {
                        if (mDirty == true)
                        {
                            mDisplay.SetCard(mCard, IsNew);
                        }

                        // Card mode and the counter are refreshed on every call, even when the
                        // card itself was not redrawn.
                        mDisplay.SetMode(ECardMode.Card);
                        UpdateCardCounter();
                    }
                    else
                    {
                        mDisplay.Empty();
                    }
                }
                else
                {
                    mDisplay.Empty();
                }

                mDirty = false;
            }
        }

        public void UpdateUpgradeDisplay()
        {
            if(mCard != null && mDisplay != null)
            {
                mDisplay.UpdateUpgradeVisual();
            }
        }

        protected void OnDestroy()
        {
            // Destroys the created card object and drops the display's references so the stack
            // leaves nothing behind.
            base.OnDestroy();
            mCard = null;

            if (mDisplay != null)
            {
                GameObject.Destroy(mDisplay.gameObject);
                mDisplay.Clear();
                mDisplay = null;
            }
        }

        /// <summary>
        /// This methode take care to update the number over the card.
        /// For the rendering
        /// </summary>
        private void UpdateCardCounter()
        {
            // Nothing is drawn unless EnableCardNumberVisual turned the badge on; the extra format
            // compares owned copies with the rarity's deck limit.
            if (mIsShownCardNumber == true)
            {
                if (mShowExtra == true)
                {
                    string lRarityID = mDisplay.Template.rarity;
                    CardRarity lTemplateRarity = Singleton<TemplateManager>.Instance.GetTemplate<CardRarity>(lRarityID);
                    string lText = string.Empty;

                    
                    // Over the limit uses the over-limit sprite and colored text, e.g. quantity 4
                    // with a limit of 3 shows "4/3".
                    if (mCard.Quantity > lTemplateRarity.maxLimitationInDeck)
                    {
                        m_CardNumberImage.ChangeSprite("UI_IMG_CardNumber_OverLimit");
                        lText = "<color=#FF4312>";
                    }
                    else
                    {
                        m_CardNumberImage.ChangeSprite("UI_IMG_CardNumber");
                        lText = "<color=#FFFFFF>";
                    }
                    
                    m_CardNumberText.text = (lText + mCard.Quantity + "/" + lTemplateRarity.maxLimitationInDeck.ToString()) + "</color>";
                }
                else
                {
                    // Copies left = quantity minus filtered. With quantity 2, 2 filtered and a
                    // limit of 2, this gives 0; with the maximum check on, the badge shows the max
                    // text and the view turns Maxed.
                    if (mCard.Quantity - mQuantityCardFiltered <= 0)
                    {
                        string lRarityID = mDisplay.Template.rarity;
                        CardRarity lTemplateRarity = Singleton<TemplateManager>.Instance.GetTemplate<CardRarity>(lRarityID);

                        if (m_CheckMaximum == true && mQuantityCardFiltered >= lTemplateRarity.maxLimitationInDeck)
                        {
                            m_CardNumberText.text = string.Format(I2.Loc.ScriptLocalization.Get("UI/SCREEN/SCREEN_Inventory_CardMax"), lTemplateRarity.maxLimitationInDeck);
                            m_CardNumberImage.ChangeSprite("UI_IMG_CardNumber_Maxed");
                            mDisplay.Maxed();
                            mIsEmpty = false;
                        }
                        else
                        {
                            // No copies left and not maxed marks the stack empty, which blocks
                            // dragging.
                            LocUtils.SetTextFromLoc(m_CardNumberText, "UI/SCREEN/SCREEN_Inventory_CardNone");
                            m_CardNumberImage.ChangeSprite("UI_IMG_CardNumber_Empty");
                            mIsEmpty = true;
                        }
                    }
                    else
                    {
                        // This branch reads the rarity from the held card's template, while the
                        // others read it from the display's template.
                        string lRarityID = mCard.TCard.rarity;
                        CardRarity lTemplateRarity = Singleton<TemplateManager>.Instance.GetTemplate<CardRarity>(lRarityID);

                        if (m_CheckMaximum == true && mQuantityCardFiltered >= lTemplateRarity.maxLimitationInDeck)
                        {
                            m_CardNumberText.text = string.Format(I2.Loc.ScriptLocalization.Get("UI/SCREEN/SCREEN_Inventory_CardMax"), lTemplateRarity.maxLimitationInDeck);
                            m_CardNumberImage.ChangeSprite("UI_IMG_CardNumber_Maxed");
                            mDisplay.Maxed();
                            mIsEmpty = false;
                        }
                        else
                        {
                            // Plain count badge, e.g. quantity 5 with 2 filtered shows "x3".
                            m_CardNumberText.text = "x" + (mCard.Quantity - mQuantityCardFiltered);
                            m_CardNumberImage.ChangeSprite("UI_IMG_CardNumber");

                            mIsEmpty = false;
                        }
                    }
                }
            }

            if (mCard.Quantity == 0 && mDisplay != null)
            {
                mDisplay.CardSeen(false);
            }
        }
	}
}

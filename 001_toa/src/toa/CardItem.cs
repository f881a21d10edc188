using UnityEngine;
using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card.component.data;
using FrimaEngine;
using System.Linq;
using System;

namespace toa
{
    /// <summary>
    /// Visual wrapper around one card prefab: tracks a display mode (card or thumbnail) and a
    /// visual state, and raises drag events only while Draggable is true.
    /// </summary>
    public class CardItem : UnityBehaviour
	{
        public delegate void CardItemDelegate(CardItem aCard);

        public event CardItemDelegate OnBeginDrag;
        public event CardItemDelegate OnDrag;
        public event CardItemDelegate OnEndDrag;

        private CCard mCard = null;

        /// <summary>
        /// Card concerned by this display
        /// </summary>
        public CCard Card
        {
            get { return mCard; }
        }

        private Animator mCardAnimator = null;
        private CardCollider mCardCollider = null;
        private CardDisplayData mCardDisplayData = null;
        private ECardMode mCardMode;
        private CardThumbnail mCardThumbnailData = null;
        private ECardDisplay mCardVisualState = ECardDisplay.Normal;
        public CardCollider CardItemCollider { get { return mCardCollider; } }

        private bool mDraggable = false;
        public bool Draggable
        {
            get { return mDraggable; }
            set
            {
                mDraggable = value;

                // The collider is resized as well as toggled because its size depends on the
                // current mode.
                if(mCardCollider != null)
                {
                    mCardCollider.Activate(value);
                    mCardCollider.Resize(mCardMode);
                }

                // Turning dragging off drops every subscriber, so callers must subscribe again
                // after setting Draggable back to true.
                if(!mDraggable)
                {
                    OnBeginDrag = null;
                    OnEndDrag = null;
                    OnDrag = null;
                }
            }
        }

        private bool mIsDragging = false;
        private Animator mMasterAnimator = null;

        public bool IsACard
        {
            get
            {
                // The transition modes count as their target, so a card that is animating toward
                // card form already reports as a card.
                return mCardMode == ECardMode.Card || mCardMode == ECardMode.ToCard;
            }
        }

        public bool IsAThumbnail
        {
            get
            {
                return mCardMode == ECardMode.Thumb || mCardMode == ECardMode.ToThumb;
            }
        }

        public TCard Template { get; private set; }

        /// <summary>
        /// Visual state of the card
        /// </summary>
        public ECardDisplay VisualState
        {
            get { return mCardVisualState; }
        }

        /// <summary>
        /// Loads the prefab from Resources on every call and adds a new CardItem, so the instance
        /// starts in mode None until SetMode is called.
        /// </summary>
        public static CardItem Create()
        {
            GameObject lPrefab = Resources.Load<GameObject>(PrefabMap.GetValue(EPrefab.CardUI));
            GameObject lInstance = GameObject.Instantiate(lPrefab);
            return lInstance.AddComponent<CardItem>();
        }

        /// <summary>
        /// Cancel the dragging of the card
        /// </summary>
        public void CancelDrag()
        {
            // Only resets the flag; OnEndDrag is not raised, so listeners must handle their own
            // cleanup on cancel.
            mIsDragging = false;
        }

        /// <summary>
        /// This methode setup and play the glow effect of the card
        /// </summary>
        /// <param name="aIsGlow"></param>
        public void Glow(bool aIsGlow, bool aIsImmediate = false)
        {
            if (mCardDisplayData)
            {
                Animator lGlow = mCardDisplayData.GetGlowAnimator();

                if (lGlow)
                {
                    // Parameters are written only on a change, so repeated calls with the same
                    // value do not restart the glow animation.
                    if (lGlow.GetBool("ShowGlow") != aIsGlow)
                    {
                        lGlow.SetBool("ShowGlow", aIsGlow);
                        // Immediate only applies when showing the glow; hiding always animates.
                        lGlow.SetBool("Immediate", (aIsGlow ? aIsImmediate : false));
                    }
                }
            }
        }

        /// <summary>
        /// This message asks for cancel a card prediction
        /// </summary>
        public void CancelPrediction()
        {
            if (mCardDisplayData != null)
            {
                mCardDisplayData.CancelPrediction();
            }
        }

        /// <summary>
        /// This message informs the card that it has been seen by the user
        /// </summary>
        public void CardSeen(bool aShowUpgradeIcon)
        {
            if (mCardDisplayData != null)
            {
                mCardDisplayData.CardSeen();
                if (aShowUpgradeIcon == true)
                    mCardDisplayData.UpdateCardUpgrade();
            }
        }

        /// <summary>
        /// Send the card display to its "Disable" state
        /// </summary>
        public void Disabled()
        {
            // The old state's bool is cleared before the new one is set, so the animator only ever
            // has one visual-state bool set. The animator bool names must match the ECardDisplay
            // names exactly.
            if (mCardAnimator.isInitialized)
            {
                mCardAnimator.SetBool(mCardVisualState.ToString(), false);
            }

            mCardVisualState = ECardDisplay.Disabled;

            if (mCardAnimator.isInitialized)
            {
                mCardAnimator.SetBool(mCardVisualState.ToString(), true);
            }
        }

        /// <summary>
        /// Send the card display to its "Empty" state
        /// </summary>
        public void Empty()
        {
            if (mCardAnimator.isInitialized)
            {
                mCardAnimator.SetBool(mCardVisualState.ToString(), false);
            }

            mCardVisualState = ECardDisplay.Empty;

            if (mCardAnimator.isInitialized)
            {
                mCardAnimator.SetBool(mCardVisualState.ToString(), true);
            }
        }

        /// <summary>
        /// Return the description of the card that is displayed.
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            return mCardDisplayData.GetDescription();
        }

        public void HideInUseIcon()
        {
            if (mCardDisplayData != null)
            {
            }
        }

        /// <summary>
        /// Send the card display to its "Maxed" state
        /// </summary>
        public void Maxed()
        {
            if (mCardAnimator.isInitialized)
            {
                mCardAnimator.SetBool(mCardVisualState.ToString(), false);
            }

            mCardVisualState = ECardDisplay.Maxed;

            if (mCardAnimator.isInitialized)
            {
                mCardAnimator.SetBool(mCardVisualState.ToString(), true);
            }
        }

        /// <summary>
        /// Send the card display to its "Normal" state
        /// </summary>
        public void Normal()
        {
            if (mCardAnimator.isInitialized)
            {
                mCardAnimator.SetBool(mCardVisualState.ToString(), false);
            }

            mCardVisualState = ECardDisplay.Normal;

            if (mCardAnimator.isInitialized)
            {
                mCardAnimator.SetBool(mCardVisualState.ToString(), true);
            }
        }

        /// <summary>
        /// Event OnMouseDown()
        /// This method take care to do the correct operation for "OnMouseDown".
        /// </summary>
        public void OnMouseDown()
        {
            //Nothing here...
        }

        /// <summary>
        /// Event OnMouseDrag
        /// This method take care to do the correct operation for "OnMouseDrag".
        /// </summary>
        public void OnMouseDrag()
        {
            // The first drag frame both starts the drag and raises OnDrag, so listeners get
            // OnBeginDrag then OnDrag in the same call. Mode None blocks dragging.
            if (Draggable == true && mIsDragging == false && (mCardMode != ECardMode.None))
            {
                mIsDragging = true;

                if (OnBeginDrag != null)
                {
                    OnBeginDrag(this);
                }
            }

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
            // OnEndDrag is skipped if Draggable was turned off during the drag, and then
            // mIsDragging stays true.
            if (Draggable == true && mIsDragging == true)
            {
                mIsDragging = false;

                if (OnEndDrag != null)
                {
                    OnEndDrag(this);
                }
            }
        }

        /// <summary>
        /// Allow the card to display update when Canva is detected.
        /// </summary>
        public void AddCanvaSorting()
        {
            mCardDisplayData.AddCanvaSorting();
        }

        /// <summary>
        /// This message predicts the value of the card for the selected resource.
        /// </summary>
        /// <param name="aLevelGain"></param>
        public void Predict(int aLevelGain)
        {
            if (mCardDisplayData != null)
            {
                mCardDisplayData.Predict(aLevelGain);
            }
        }

        /// <summary>
        /// Set the display with proper informations on the card
        /// </summary>
        /// <param name="aCard"></param>
        public void SetCard(CCard aCard, bool aNewCard, bool aKeepCard = true)
        {
            if (mCardDisplayData != null)
            {
                // The template and level come from the owned card; the false argument is passed
                // the same way in every shown call.
                mCardDisplayData.InitializeDisplay(aCard.TCard, false, aCard.Level, aNewCard);
            }

            if (mCardThumbnailData != null)
            {
                mCardThumbnailData.InitializeDisplay(aCard.TCard, aCard.Level);
            }

            // Resets to Normal even when the previous state was Disabled, Maxed or Unknown.
            Normal();
            Template = aCard.TCard;

            // With aKeepCard false, only the template is kept and Card keeps whatever was stored
            // before.
            if (aKeepCard == true)
            {
                mCard = aCard;
            }
        }

        /// <summary>
        /// Set the display with proper informations on the card
        /// </summary>
        /// <param name="aCard"></param>
        public void SetCard(TCard aCard, bool aUnknown = true, int aLevel = 1)
        {
            if (mCardDisplayData != null)
            {
                //Get Template Cards Seen
                var _TemplateSeen = MonoSingleton<DataManager>.Instance.GetCardTemplateListSeen();

                // The new tag is shown when the template id is not in the seen list.
                mCardDisplayData.InitializeDisplay(aCard, false, aLevel, !_TemplateSeen.Contains(aCard.Id));
            }
            
            // When setting a card template, set it into card mode
            SetMode(ECardMode.Card);

            // Unknown is set directly, not through a helper, and the new tag is hidden. If
            // mCardDisplayData is missing, HideNewTag throws.
            if (aUnknown == true)
            {
                if (mCardAnimator.isInitialized)
                {
                    mCardAnimator.SetBool(mCardVisualState.ToString(), false);
                }

                mCardVisualState = ECardDisplay.Unknown;

                if (mCardAnimator.isInitialized)
                {
                    mCardAnimator.SetBool(mCardVisualState.ToString(), true);
                }

                mCardDisplayData.HideNewTag();
            }
            else
            {
                Normal();
            }

            Template = aCard;
            // Card is cleared because only a template is displayed here; RefreshLevel would then
            // throw on Card.
            mCard = null;
        }

        public void SetMode(ECardMode aMode)
        {
            // Asking for ToThumb while already in Thumb, or ToCard while already in Card, is
            // ignored so the scale animation does not replay.
            bool lWillGoToThumb = (aMode == ECardMode.ToThumb && mCardMode == ECardMode.Thumb);
            bool lWillGoToCard = (aMode == ECardMode.ToCard && mCardMode == ECardMode.Card);

            // Block scale for new thumb to thumb or card to card mode
            if (lWillGoToThumb == true || lWillGoToCard == true)
            {
                return;
            }

            // The change is re-applied even when the mode is unchanged if the animator bool is not
            // set, for example after the animator was reinitialised.
            bool lIsSameModeAsAnimation = (mMasterAnimator.isInitialized && mMasterAnimator.GetBool(aMode.ToString()));
            if (aMode != mCardMode || lIsSameModeAsAnimation == false)
            {
                if (mMasterAnimator.isInitialized)
                {
                    mMasterAnimator.SetBool(mCardMode.ToString(), false);
                }

                mCardMode = aMode;

                if (mMasterAnimator.isInitialized)
                {
                    mMasterAnimator.SetBool(mCardMode.ToString(), true);
                }

                if (mCardCollider != null)
                {
                    mCardCollider.Resize(mCardMode);
                }
            }
        }

        public ECardMode GetMode()
        {
            return mCardMode;
        }

        private void Awake()
        {
            mCardDisplayData = GetComponent<CardDisplayData>();
            mCardThumbnailData = GetComponent<CardThumbnail>();
            mCardCollider = GetComponent<CardCollider>();

            if (mCardDisplayData != null)
            {
                mMasterAnimator = mCardDisplayData.GetMasterAnimator();
                mCardAnimator = mCardDisplayData.GetCardAnimator();
            }

            // None means the card is not shown in any form yet, which also blocks dragging.
            mCardMode = ECardMode.None;
        }

        public void UpdateUpgradeVisual()
        {
            if (mCardDisplayData != null)
            {
                mCardDisplayData.UpdateCardUpgrade();
            }
        }

        public void RefreshLevel()
        {
            if (mCardDisplayData != null)
            {
                // Needs a kept CCard; after SetCard(TCard) Card is null and this throws.
                mCardDisplayData.InitializeDisplay(Card.TCard, false, Card.Level, false);
            }

            if (mCardThumbnailData != null)
            {
                mCardThumbnailData.InitializeDisplay(Card.TCard, Card.Level);
            }
        }

        /// <summary>
        /// Drops the references only; the GameObject is not destroyed here. Methods that use
        /// mCardDisplayData without a check will throw afterward.
        /// </summary>
        public void Clear()
        {
            mCard = null;
            mCardDisplayData = null;
            mCardThumbnailData = null;
            mCardCollider = null;
        }
    }
}

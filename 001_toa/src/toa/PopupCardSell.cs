/*
 * A popup that sells copies of one card for soft currency, playing one sell animation per sale and
 * closing itself once no copies remain. OnBtnSell checks whether selling would cut into copies
 * used by decks and asks for confirmation in that case; SellCard then updates the data, queues an
 * animation kind chosen from the remaining quantity and refreshes the owned-count display. Update
 * drains that queue one entry at a time while no sell animation is playing, and only when the
 * queue is empty does it act on the close flag. OnDestroy dispatches a sold event when the
 * quantity differs from the value captured in OnStart.
 */
using com.garrarel.snowstorm.toa.module.card.component.data;
using FrimaEngine;
using I2.Loc;
using com.garrarel.snowstorm.toa.module.card.component;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace toa
{
    public class PopupCardSell : PopupBaseCardManage
    {
        private enum ECommandAnim
        {
            SELL_TO_MULTI,
            SELL_TO_SINGLE,
            SELL_TO_NONE
        }

        [SerializeField] Color m_ColorExtra;
        [SerializeField] Color m_ColorNormal;
        [SerializeField] TMPro.TextMeshProUGUI m_DeckLimitText;
        [SerializeField] TMPro.TextMeshProUGUI m_FlavorText;
        [SerializeField] TMPro.TextMeshProUGUI m_OwnedAmountText;
        [SerializeField] TMPro.TextMeshProUGUI m_OwnedText;

        [SerializeField] Doobers m_SoftCurrencyDoobers;
        [SerializeField] Transform m_DoobersStartPoint;

        /// <summary>
        /// Holds one entry per completed sale, so several quick sells each get their animation
        /// played in order rather than overlapping.
        /// </summary>
        private Queue<ECommandAnim> mCommandAnimQueue;
        /// <summary>
        /// Set when the last copy is sold; Update honours it only after every queued animation has
        /// been played.
        /// </summary>
        private bool mIsNeedToClosePopup;
        /// <summary>
        /// Captured in OnStart and compared in OnDestroy to decide whether any sale happened during
        /// this popup's life.
        /// </summary>
        private int mStartQuantity;

        #region Event From Unity
        public override void Awake()
        {
            base.Awake();
            mCommandAnimQueue = new Queue<ECommandAnim>();
        }

        protected override void Update()
        {
            // At most one animation starts per frame, and only once the previous one has finished;
            // the else-if keeps the close from starting while animations are still queued.
            if (mCommandAnimQueue.Count > 0 && !IsSellAnimPlaying)
                PlaySellAnimation();

            else if (mIsNeedToClosePopup && !IsSellAnimPlaying)
            {
                mIsNeedToClosePopup = false;
                StartCoroutine(ClosePopup());
            }
        }

        private IEnumerator ClosePopup()
        {
            yield return new WaitForSeconds(1.0f);
            SceneManager.Instance.HideScreen(EScreen.POPUP_CardSell);
        }

        protected override void OnBackPressed()
        {
            this.BackPressed = true;
            SceneManager.Instance.HideScreen(EScreen.POPUP_CardSell);
        }

        protected override void OnDestroy()
        {
            if (mStartQuantity != CardInfo.mCCard.Quantity)
            {

                if (CardInfo.mCCard != null)
                    EventManager.Instance.Dispatch(EGlobalEvent.OnCardSold, CardInfo.mCCard);
            }

            // Removed here as well because the popup can be destroyed before OnOnAllDooberDoneSoft
            // has unsubscribed these handlers.
            m_SoftCurrencyDoobers.OnDooberArrive -= OnOnDooberArriveSoft;
            m_SoftCurrencyDoobers.OnAllDooberDone -= OnOnAllDooberDoneSoft;

            base.OnDestroy();
        }

        protected override void OnStart()
        {
            mStartQuantity = CardInfo.mCCard.Quantity;
            CardRarity _Rarity = DataManager.Instance.GetCardRarity(CardInfo.mCardTemplate.rarity);

            // Shows the gold gained per copy sold, taken from the card's rarity.
            SetAmountText(_Rarity.sellGold, "+", string.Empty);

            m_FlavorText.text = ScriptLocalization.Get(CardInfo.mCardTemplate.loreLocId);
            m_DeckLimitText.text = _Rarity.maxLimitationInDeck.ToString();

            UpdateStack();
        }
        #endregion

        #region LOGIC
        public void OnBtnSell()
        {
            AudioManager.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString());

            if (CardInfo.mCCard.Quantity > 0)
            {
                int _MaximumDeckUsage = DataManager.Instance.GetMaxUsedQtyInDecks(CardInfo.mCCard.DeckList);

                // If every owned copy is needed by some deck, for example 2 owned and a deck using
                // 2, selling would leave a deck short, so a Yes/No confirmation is shown and the
                // sale runs only through OnSellAccepted.
                if (CardInfo.mCCard.Quantity <= _MaximumDeckUsage)
                {
                    string _Title = ScriptLocalization.Get("UI/POPUP/POPUP_Dismantle_Equipped_Title");
                    string _Desc = ScriptLocalization.Get("UI/POPUP/POPUP_Dismantle_Equipped_Desc");

                    SceneManager.Instance.ShowPopupText(EPopupStyle.Yes_No, _Title, _Desc, OnSellAccepted, ScriptLocalization.Get("UI/BUTTON/BTN_Sell"), ScriptLocalization.Get("UI/BUTTON/BTN_Cancel"));
                    return;
                }

                SellCard(CardInfo.mCCard);
            }
        }

        private void OnSellAccepted(EDialogResult aDialogResult)
        {
            if (aDialogResult == EDialogResult.Yes)
                SellCard(CardInfo.mCCard);
        }

        /// <summary>
        /// The branch reads the quantity after DataManager.SellCard has run, so the animation
        /// reflects what remains: more than one copy gives SELL_TO_MULTI, exactly one gives
        /// SELL_TO_SINGLE, and anything lower disables the button and flags the popup to close.
        /// </summary>
        private void SellCard(CCard aCard)
        {
            DataManager.Instance.SellCard(aCard);

            if (aCard.Quantity > 1)
                mCommandAnimQueue.Enqueue(ECommandAnim.SELL_TO_MULTI);

            else if (aCard.Quantity == 1)
                mCommandAnimQueue.Enqueue(ECommandAnim.SELL_TO_SINGLE);

            else
            {
                mCommandAnimQueue.Enqueue(ECommandAnim.SELL_TO_NONE);

                EnableButton(false);

                mIsNeedToClosePopup = true;
            }

            UpdateStack();
            
        }

        private void PlaySellAnimation()
        {
            CardRarity _Rarity = DataManager.Instance.GetCardRarity(CardInfo.mCardTemplate.rarity);

            m_SoftCurrencyDoobers.transform.position = m_DoobersStartPoint.position;

            // Subscribed per animation and unsubscribed again in OnOnAllDooberDoneSoft.
            m_SoftCurrencyDoobers.OnDooberArrive += OnOnDooberArriveSoft;
            m_SoftCurrencyDoobers.OnAllDooberDone += OnOnAllDooberDoneSoft;

            if (_Rarity.doobers > 0)
                m_SoftCurrencyDoobers.Play(_Rarity.doobers, _Rarity.sellGold);
            else
                m_SoftCurrencyDoobers.Play(_Rarity.doobers, _Rarity.sellGold);

            // The dequeued kind selects the card animation matching the quantity left at the time
            // of that sale.
            switch (mCommandAnimQueue.Dequeue())
            {
                case ECommandAnim.SELL_TO_MULTI:
                    SellToMulti();
                    break;

                case ECommandAnim.SELL_TO_SINGLE:
                    SellToSingle();
                    break;

                case ECommandAnim.SELL_TO_NONE:
                    SellToNone();
                    break;

            }

        }

        private void OnOnAllDooberDoneSoft()
        {
            // Raised once after all doobers have landed, then the handlers are detached until the
            // next animation.
            EventManager.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);

            m_SoftCurrencyDoobers.OnDooberArrive -= OnOnDooberArriveSoft;
            m_SoftCurrencyDoobers.OnAllDooberDone -= OnOnAllDooberDoneSoft;
        }

        private void OnOnDooberArriveSoft(int aValue)
        {
            // Each arriving doober raises the displayed soft currency by the value it carries.
            EventManager.Instance.Dispatch(EGlobalEvent.OnIncSoftCurrency, aValue);
        }

        private void UpdateStack()
        {
            m_OwnedAmountText.text = CardInfo.mCCard.Quantity.ToString();

            CardRarity _Rarity = DataManager.Instance.GetCardRarity(CardInfo.mCardTemplate.rarity);

            // More copies than a deck may hold get the extra colour, for example 4 owned with a
            // deck limit of 3; otherwise the normal colour is used.
            if (CardInfo.mCCard.Quantity > _Rarity.maxLimitationInDeck)
            {
                m_OwnedAmountText.color = m_ColorExtra;
                m_OwnedText.color = m_ColorExtra;
            }
            else
            {
                m_OwnedAmountText.color = m_ColorNormal;
                m_OwnedText.color = m_ColorNormal;
            }
        }
        #endregion
    }
}

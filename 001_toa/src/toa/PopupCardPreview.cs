/*
 * Previews one card stack and lets the player step through its copies and sell the card.
 * Initialize must run before use: it marks a new stack as seen, creates the CardItem display and
 * picks between two modes. Owned, dismantlable cards get the sell panel, the XP bar and Up/Down
 * navigation; any other card shows a read-only template view. Selling asks for confirmation only
 * for epic and legendary cards. It then dispatches OnCardSold, sells through DataManager,
 * refreshes the stack and closes. OnDestroy resets the stack display, so it relies on Initialize
 * having set mStack.
 */
using System;
using com.garrarel.snowstorm.template;
using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card.component.data;
using allalor.common.patterns;
using FrimaEngine;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace toa
{
    public class PopupCardPreview : ToaUIScreen
    {
        private CCard mCard;
        [SerializeField] private GameObject m_DisplayContainer;
        [SerializeField] private ButtonIgloo m_UpBtn;
		[SerializeField] private ButtonIgloo m_DownBtn;
        [SerializeField] private TextMeshProUGUI m_DescriptionText;
        [SerializeField] private TextMeshProUGUI m_QuantityText;
        [SerializeField] private TextMeshProUGUI m_CardValueAmountText;
        [SerializeField] private GameObject m_SellPNL;
        [SerializeField] private FusionXpBar m_XpBar;
        private CardItem mDisplay;
        private int mCurrentIndex;
        private int mCardValue;
        [SerializeField] private float m_CardScale;
        private CardStack mStack;

        protected override void Start()
        {
            base.Start();
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_CardSelection.ToString(), 1f, 0f, 0f);
        }

        public void Initialize(CardStack aCardStack)
        {
            this.mStack = aCardStack;
            this.mCard = this.mStack.Card;
            // IsNew is cleared here so reopening the preview does not report the card as seen
            // again.
            if (this.mStack.IsNew)
            {
                MonoSingleton<DataManager>.Instance.UpdateCardListSeenStatus(this.mStack.Display.Template.Id);
                this.mStack.IsNew = false;
            }
            this.mDisplay = CardItem.Create();
            this.mDisplay.gameObject.transform.SetParent(this.m_DisplayContainer.gameObject.transform);
            this.mDisplay.gameObject.transform.localPosition = Vector3.zero;
            this.mDisplay.gameObject.transform.localScale = new Vector3(this.m_CardScale, this.m_CardScale, this.m_CardScale);
            this.mDisplay.gameObject.transform.localRotation = Quaternion.identity;
            this.mDisplay.Draggable = false;
            CardRarity templateRarity = Singleton<TemplateManager>.Instance.GetTemplate<CardRarity>(this.mStack.Display.Template.rarity);
            // Both checks must pass; e.g. quantity 0, or a rarity with dismantleXp 0, gives the
            // read-only view with both arrows disabled.
            if (this.mCard.Quantity > 0 && templateRarity.dismantleXp > 0)
            {
                this.m_XpBar.gameObject.SetActive(true);
                this.m_SellPNL.SetActive(true);
                this.mCurrentIndex = 0;
                this.UpdateCardAt(this.mCurrentIndex);
                // The index starts at 0, so Down starts disabled and Up is enabled when there is
                // more than one copy.
                this.m_UpBtn.interactable = (this.mCurrentIndex < this.mCard.Quantity - 1);
                this.m_DownBtn.interactable = (this.mCurrentIndex > 0);
                return;
            }
            this.m_XpBar.gameObject.SetActive(false);
            this.m_SellPNL.SetActive(false);
            // The read-only view draws the template at level 1 and resets the XP bar.
            this.mDisplay.SetCard(this.mStack.Display.Template, false, 1);
            this.m_XpBar.SetLevel(0, 0, string.Empty);
            this.mDisplay.SetMode(ECardMode.Card);
            this.m_UpBtn.interactable = false;
            this.m_DownBtn.interactable = false;
        }

        /// <summary>
        /// The card drawn is always mCard; aIndex only changes the counter, e.g. index 0 of 3
        /// copies shows "1/3". The sell value comes from the rarity's sellGold.
        /// </summary>
        private void UpdateCardAt(int aIndex)
        {
            CardRarity templateRarity = Singleton<TemplateManager>.Instance.GetTemplate<CardRarity>(this.mCard.Rarity);
            this.mDisplay.SetCard(this.mCard, false, true);
            this.m_XpBar.SetLevel(this.mCard.Level, 0, this.mCard.Rarity);
            this.mDisplay.SetMode(ECardMode.Card);
			this.m_DescriptionText.text = ScriptLocalization.Get(this.mCard.LoreLocId);
            this.m_QuantityText.text = string.Format("{0}/{1}", aIndex + 1, this.mCard.Quantity);
            this.mCardValue = templateRarity.sellGold;
            this.m_CardValueAmountText.text = this.mCardValue.ToString();
        }

        public void OnSellClicked()
        {
            // Without a card in the display, the click does nothing.
            if (null != this.mDisplay.Card)
            {
                ERarity tRarity = MonoSingleton<DataManager>.Instance.GetRarity(this.mDisplay.Template);
                // Epic and legendary go through a Yes/No popup whose answer reaches
                // OnExitPopupCallback; other rarities are sold at once as if Yes was chosen.
                if (tRarity == ERarity.EPIC || tRarity == ERarity.LEGENDARY)
                {
                    string tTitle = ScriptLocalization.Get("UI/POPUP/POPUP_Sell_EpicLegendary_Title");
                    string tMessage = ScriptLocalization.Get("UI/POPUP/POPUP_Sell_EpicLegendary_Desc");
                    MonoSingleton<SceneManager>.Instance.ShowPopupText(EPopupStyle.Yes_No, tTitle, tMessage, new Action<EDialogResult>(this.OnExitPopupCallback), string.Empty, string.Empty);
                }
                else
                {
                    this.OnExitPopupCallback(EDialogResult.Yes);
                }
            }
        }

        private void OnExitPopupCallback(EDialogResult aResult)
        {
            // Any answer other than Yes leaves the popup open and the card unsold.
            if (aResult == EDialogResult.Yes)
            {
                // The event is dispatched before SellCard, so listeners get the card as it was
                // before the sale.
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCardSold, new object[]
                {
                    this.mDisplay.Card
                });
                MonoSingleton<DataManager>.Instance.SellCard(this.mDisplay.Card);
                this.mStack.UpdateDisplay();
                MonoSingleton<SceneManager>.Instance.HideScreen(toa.EScreen.POPUP_CardPreview);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.mStack.ResetDisplay();
        }

        public void OnUpPressed()
        {
            // The compound assignment changes the field before clamping; e.g. index 2 with 3
            // copies becomes 3 and is clamped back to 2. Up is disabled at the last index.
            this.mCurrentIndex = UnityUtils.Clamp(this.mCurrentIndex += 1, 0, this.mCard.Quantity - 1);
            this.UpdateCardAt(this.mCurrentIndex);
            this.m_UpBtn.interactable = (this.mCurrentIndex < this.mCard.Quantity - 1);
            this.m_DownBtn.interactable = (this.mCurrentIndex > 0);
        }

        public void OnDownPressed()
        {
            // Clamping keeps the index at 0 or above, and Down is disabled again once index 0 is
            // reached.
            this.mCurrentIndex = UnityUtils.Clamp(this.mCurrentIndex -= 1, 0, this.mCard.Quantity - 1);
            this.UpdateCardAt(this.mCurrentIndex);
            this.m_UpBtn.interactable = (this.mCurrentIndex < this.mCard.Quantity - 1);
            this.m_DownBtn.interactable = (this.mCurrentIndex > 0);
        }

        public void OnClosePressed()
        {
            MonoSingleton<SceneManager>.Instance.HideScreen(toa.EScreen.POPUP_CardPreview);
        }
    }
}

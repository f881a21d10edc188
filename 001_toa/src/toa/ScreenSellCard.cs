/*
 * Runs the card-selling screen: it lists, for each of four rarities, how many extra cards there
 * are and their gold value, and sells them all with one button. Setup waits for the page stack to
 * be ready, then loads the rarity texts, draws the totals, enables selling, starts listening to
 * filter changes and dispatches OnTransitionCompleted. Each sale plays soft-currency doobers.
 * Every doober that lands adds its value to the currency display, and the last one triggers a full
 * currency refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using FrimaEngine;

using System;

using I2.Loc;

using TMPro;

using com.garrarel.snowstorm.toa.module.card.component;
using com.garrarel.snowstorm.toa.module.card;
using com.garrarel.snowstorm.toa.module.card.configuration;
using System.Collections.Generic;

namespace toa
{
	public class ScreenSellCard : ToaUIScreen 
	{
		[SerializeField]
		private ButtonIgloo[] m_ButtonList;

		[SerializeField]
		private ButtonIgloo m_SellExtraButton;

		[SerializeField]
		private StackPages m_StackPages;

		[SerializeField]
		private TextMeshProUGUI[] m_Rarities;

		[SerializeField]
		private TextMeshProUGUI m_PriceText;

	    /// <summary>
	    /// One localized format per rarity, with arguments count and price, in the same order as
	    /// m_Rarities.
	    /// </summary>
	    private string[] mMassSellTexts;

		[SerializeField]
		private	FilterButton	m_FilterButton;

		[SerializeField]
		private	Doobers	m_SoftCurrencyDoobers;

		[SerializeField]
		private StackPageUI	m_Pages;

	    /// <summary>
	    /// Gold for all extra cards as last computed by UpdateExtraCardsVisual. OnSellExtraPressed
	    /// uses it as the doober total.
	    /// </summary>
	    private int mTotalPrice;
		
	    protected override void Start() 
		{
			base.Start();

			// OnPageReady removes itself on its first call, so the setup below runs once.
			this.m_Pages.OnPageReady += this.OnPageReady;

			// Each sold card triggers a recount of the extra-card totals.
			MonoSingleton<EventManager>.Instance.AddListener<CCard>(EGlobalEvent.OnCardSold, this.OnCardSold);
		}

		private void OnCardSold(CCard aCard)
		{
			UpdateExtraCardsVisual();
		}

		private	void	OnPageReady()
		{
			this.m_Pages.OnPageReady -= this.OnPageReady;

			this.mMassSellTexts = new string[] { 	ScriptLocalization.Get("UI/SCREEN/SCREEN_SellCards_MassSell_AmountCommon"), 
													ScriptLocalization.Get("UI/SCREEN/SCREEN_SellCards_MassSell_AmountRare"), 
													ScriptLocalization.Get("UI/SCREEN/SCREEN_SellCards_MassSell_AmountEpic"),
													ScriptLocalization.Get("UI/SCREEN/SCREEN_SellCards_MassSell_AmountLegendary"),
												};

			UpdateExtraCardsVisual();

			// Selling is enabled on the page stack only after the pages report ready.
			this.m_StackPages.EnableSell(true);
			this.m_SoftCurrencyDoobers.PlaySoundOnDestination(ESfx.SFX_SingleCoin);

			MonoSingleton<EventManager>.Instance.AddListener(EGlobalEvent.OnUpdateFilter, new System.Action(this.OnFiltered));
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnTransitionCompleted);		
		}

		protected override void OnDestroy()
		{
			DefaultScreenController.Filter.Reset();
			MonoSingleton<EventManager>.Instance.RemoveListener<CCard>(EGlobalEvent.OnCardSold, this.OnCardSold);
			MonoSingleton<EventManager>.Instance.RemoveListener(EGlobalEvent.OnUpdateFilter, new System.Action(this.OnFiltered));

			this.m_SoftCurrencyDoobers.OnDooberArrive -= OnOnDooberArrive;
			this.m_SoftCurrencyDoobers.OnAllDooberDone -= OnOnAllDooberDone;
		}

		private	void	OnFiltered()
		{
			m_FilterButton.IsOn = DefaultScreenController.Filter.IsFiltering();
		}

		/// <summary>
		/// Recounts extra cards by rarity and rewrites the per-rarity lines, the total price and
		/// the sell button state.
		/// </summary>
		private	void	UpdateExtraCardsVisual()
		{
			Dictionary<int, CCardInventory.ExtraInfo> extraCards = this.m_StackPages.Inventory.GetExtraInfo();

	        this.mTotalPrice = 0;

			for (int i = 0; i < this.mMassSellTexts.Length; i++)
			{
				// The inventory keys its extra info by rarity number 1 to 4, while the arrays use
				// 0 to 3, hence i + 1.
				if (extraCards.ContainsKey(i + 1))
				{
					// E.g. sellGold 50 and 3 extra cards give 150 for that rarity, which is added
					// to the total.
					int price = extraCards[i + 1].mRarity.sellGold * extraCards[i + 1].mCount;
					mTotalPrice += price;

					m_Rarities[i].text = string.Format(this.mMassSellTexts[i], extraCards[i + 1].mCount, LocUtils.FormatDigitSeparation(price));
				}
				else
				{
					m_Rarities[i].text = string.Format(this.mMassSellTexts[i], "0", "0");
				}
			}
			
			// The button is usable only when there is gold to gain. The price text is rewritten
			// only in that case.
			if (mTotalPrice > 0)
			{
				m_SellExtraButton.interactable = true;
				LocUtils.FormatDigitSeparation(this.m_PriceText, mTotalPrice, string.Empty, string.Empty);
			}
			else
			{
				m_SellExtraButton.interactable = false;
			}
		}

	    public	void	OnSellExtraPressed()
	    {
	        int qty = MonoSingleton<ParameterManager>.Instance.GetMassSellDooberQty();

			// The sale runs first, but Play below still receives mTotalPrice as it was before
			// UpdateExtraCardsVisual recounts it.
			m_StackPages.Inventory.SellExtraCards();

			// The doober handlers are added per sale and removed in OnOnAllDooberDone once the
			// burst ends.
			this.m_SoftCurrencyDoobers.OnDooberArrive += OnOnDooberArrive;
			this.m_SoftCurrencyDoobers.OnAllDooberDone += OnOnAllDooberDone;

			this.m_SoftCurrencyDoobers.Play(qty, mTotalPrice);

			UpdateExtraCardsVisual();
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_Purchase.ToString(), 1f, 0f, 0f);
	    }

		private void OnOnAllDooberDone()
		{
			this.m_SoftCurrencyDoobers.OnDooberArrive -= OnOnDooberArrive;
			this.m_SoftCurrencyDoobers.OnAllDooberDone -= OnOnAllDooberDone;

			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);
		}

		/// <summary>
		/// Each landing doober raises the displayed soft currency by its share of the sale.
		/// </summary>
		private void OnOnDooberArrive(int aValue)
		{
			MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnIncSoftCurrency, aValue);
		}

		protected override void OnBackPressed()
	    {
			if (!MonoSingleton<PopupManager>.Instance.HavePopupOpen())
			{
				base.BackPressed = true;
				MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
				// The button list is handed to the scene change along with the target scene.
				MonoSingleton<SceneManager>.Instance.ChangeScene(EScene.Menu, this.m_ButtonList, true, true);
			}
	    }

		public	void	OnFilterPressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
			MonoSingleton<SceneManager>.Instance.ShowScreen(EScreen.POPUP_Filters, true);
		}

		public	void	OnStoreSoftCurrencyPressed()
		{
			MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
			MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_CurrencyStore, ECurrency.SOFT);
		}
	}
}

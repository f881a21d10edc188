/*
 * Runs the currency store popup, which sells soft-currency packs for in-game currency and
 * hard-currency packs through the in-app store. On Start a coroutine fills one package entry per
 * serialized UI slot from shop data, one slot per frame, then shows the popup and opens the tab
 * chosen in InitInfos. Buying with in-game currency pays at once and plays the soft doober
 * animation from the pressed button. Buying with real money only starts the store purchase; the
 * reward animation runs later, when the global purchase-completed event reaches
 * OnPurchaseCompleted. Doober handlers are added per purchase and removed when all doobers are
 * done, and OnDestroy removes the event listener and restores the drag threshold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FrimaEngine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Scripting;
using UnityEngine.UI;

namespace toa
{
    public class PopupCurrencyStore : ToaUIScreen
    {
        /// <summary>
        /// Names the inner menu animator bool that is currently set. SelectTab passes each value's
        /// name through ToString as an animator parameter, so the names must match parameters in
        /// that controller. Empty means no bool has been set yet.
        /// </summary>
        private enum EInnerAnimState
        {
            Empty = 0,
            SoftCurrency = 1,
            HardCurrency = 2,
        }

        [Serializable]
        private struct SPackageUI
        {
            public ButtonIgloo m_Button;
            public TMPro.TextMeshProUGUI m_TextCost;
            public TMPro.TextMeshProUGUI m_TextQty;
        }

        /// <summary>
        /// Pairs the scene widgets of one slot with the shop data behind it. It is a struct, so
        /// copies share only the referenced UI components.
        /// </summary>
        private struct SPackage
        {
            public SPackageUI m_UI;
            public ToaStore.SPackageInfo mInfo;
        }
        
        [SerializeField] private Doobers    m_SoftCurrencyDoobers;
        [SerializeField] private Doobers    m_HardCurrencyDoobers;

        [SerializeField] private ButtonIgloo    m_BtnHardCurrency;
        [SerializeField] private ButtonIgloo    m_BtnSoftCurrency;
        [SerializeField] private List<SPackageUI>    m_HardPackage;

        [SerializeField] private Animator   m_MasterAnimator;
        [SerializeField] private Animator   m_InnerMenuAnimator;

        [SerializeField] private List<SPackageUI>   m_SoftPackage;
        [SerializeField] private List<ButtonIgloo>  m_TabButton;
        [SerializeField] private TMPro.TextMeshProUGUI   m_TitleScreenText;

        /// <summary>
        /// Starts as Empty, so the first SelectTab has no previous bool to clear.
        /// </summary>
        private EInnerAnimState mCurrentInnerStateAnim;

        private List<SPackage> mHardPackage = new List<SPackage>();
        /// <summary>
        /// Slot indexes of the last pressed hard and soft buttons. The doobers for the next reward
        /// are placed at these buttons.
        /// </summary>
        private int mLastHCButtonIndex;
        private int mLastSCButtonIndex;

        /// <summary>
        /// Indexes into m_TabButton for each tab. They are list positions, not currency values.
        /// </summary>
        private const int HARD_TAB = 1;
        private const int SOFT_TAB = 0;
        private List<SPackage> mSoftPackage = new List<SPackage>();
        /// <summary>
        /// Tab value passed to InitInfos and applied once the inner animator is ready. It stays 0
        /// if InitInfos is never called.
        /// </summary>
        private int mInitSelection;
        
        protected override void Start()
        {
            StartCoroutine(InitCurrencyPopup());
        }

        private IEnumerator InitCurrencyPopup()
        {
            // Raises the drag threshold while the popup is open. OnDestroy sets it back to 5.
            if(EventSystem.current!=null)
            { 
				EventSystem.current.pixelDragThreshold = 50; 
			}

            MonoSingleton<EventManager>.Instance.AddListener<ToaStore.SPackageInfo>(EGlobalEvent.OnPurchaseCompleted, OnPurchaseCompleted);

            // Each yield moves the next step to a later frame, so opening the popup does not do
            // all of its work in one frame.
            yield return null;
            m_SoftCurrencyDoobers.PlaySoundOnDestination(ESfx.SFX_SingleCoin);
            yield return null;
            m_HardCurrencyDoobers.PlaySoundOnDestination(ESfx.SFX_SingleGem);
            yield return null;
            
            // Soft packages are filled before hard ones, and each slot takes at least two frames.
            // A buy press on a slot that is not yet filled fails the Count check in OnBuy*Package
            // and does nothing.
            yield return InitSoftPackage();
            yield return InitHardPackage();

            // Waits for the animator to initialize before setting its parameter, so the visibility
            // bool is not set on a controller that is not ready yet.
            while(!m_MasterAnimator.isInitialized)
                yield return null;
            
            m_MasterAnimator.SetBool("isVisible", true);
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyPopupOpened);

            while(!m_InnerMenuAnimator.isInitialized)
                yield return null;

            SelectTab(mInitSelection);
        }

        public override void InitInfos(System.Object aInfos)
        {
            // Unboxes the tab value. A null or a boxed type that cannot be unboxed to int throws
            // here.
            mInitSelection = (int)aInfos;
        }

        public void OnBuyHardPackage(int aBtnIndex)
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);

            // The index is stored before the range check, so OnPurchaseCompleted can later place
            // the hard doobers at the button that started the real-money purchase.
            mLastHCButtonIndex = aBtnIndex;
            if(aBtnIndex < mHardPackage.Count)
            {
                Buy(mHardPackage[aBtnIndex]);
            }
        }

        public void OnBuySoftPackage(int aBtnIndex)
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);

            mLastSCButtonIndex = aBtnIndex;
            if(aBtnIndex < mSoftPackage.Count)
            {
                Buy(mSoftPackage[aBtnIndex]);
            }
        }

        public void OnClosePressed()
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);

            MonoSingleton<SceneManager>.Instance.HideScreen(EScreen.POPUP_CurrencyStore);
        }

        public void OnDestroy()
        {
            // Tears down in this order: announce the close, stop listening for purchases, restore
            // the drag threshold, drop any soft doober handlers left by an unfinished animation,
            // then ask listeners to refresh currency.
            base.OnDestroy();

            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyPopupClosed);
            MonoSingleton<EventManager>.Instance.RemoveListener<ToaStore.SPackageInfo>(EGlobalEvent.OnPurchaseCompleted, OnPurchaseCompleted);

			if(EventSystem.current!=null)
			{ 
			    EventSystem.current.pixelDragThreshold = 5;
			}
			
            m_SoftCurrencyDoobers.OnDooberArrive -= OnOnDooberArriveSoft;
            m_SoftCurrencyDoobers.OnAllDooberDone -= OnOnAllDooberDoneSoft;

            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);
        }

        public void OnSelectTab(int aCurrencyTab)
        {
            MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ButtonPressed.ToString(), 1f, 0f, 0f);
            SelectTab(aCurrencyTab);
        }
        
        /// <summary>
        /// Locks the button of the chosen tab so it cannot be pressed again, and unlocks the other
        /// one. It clears the old animator bool before setting the new one. For example, going from
        /// soft to hard sets "SoftCurrency" to false, then "HardCurrency" to true. Values that are
        /// neither SOFT nor HARD change nothing.
        /// </summary>
        private void SelectTab(int aCurrencyTab)
        {
            switch ((ECurrency)aCurrencyTab)
            {
                case ECurrency.SOFT:
                    m_TabButton[SOFT_TAB].interactable = false;
                    m_TabButton[HARD_TAB].interactable = true;

                    m_BtnSoftCurrency.interactable = false;
                    m_BtnHardCurrency.interactable = true;

                    if(mCurrentInnerStateAnim != EInnerAnimState.Empty)
                    {
                        m_InnerMenuAnimator.SetBool(mCurrentInnerStateAnim.ToString(), false);
                    }

                    mCurrentInnerStateAnim = EInnerAnimState.SoftCurrency;
                    m_InnerMenuAnimator.SetBool(mCurrentInnerStateAnim.ToString(), true);
                    break;

                case ECurrency.HARD:
                    m_TabButton[SOFT_TAB].interactable = true;
                    m_TabButton[HARD_TAB].interactable = false;

                    m_BtnSoftCurrency.interactable = true;
                    m_BtnHardCurrency.interactable = false;

                    if (mCurrentInnerStateAnim != EInnerAnimState.Empty)
                    {
                        m_InnerMenuAnimator.SetBool(mCurrentInnerStateAnim.ToString(), false);
                    }
                    
                    mCurrentInnerStateAnim = EInnerAnimState.HardCurrency;
                    m_InnerMenuAnimator.SetBool(mCurrentInnerStateAnim.ToString(), true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Non-REAL packages are paid from the owned balance of their own currency type. For
        /// example, 500 owned against a cost of 300 buys the item. 200 owned against a cost of 300
        /// opens the not-enough popup, whose callback switches to the hard tab.
        /// </summary>
        private void Buy(SPackage aPackage)
        {
            if (aPackage.mInfo.mCurrencyType != ECurrency.REAL)
            {
                long tOwnedCurrency = MonoSingleton<DataManager>.Instance.GetCurrencyAmount(aPackage.mInfo.mCurrencyType);

                if (tOwnedCurrency >= aPackage.mInfo.mCost)
                {
                    MonoSingleton<DataManager>.Instance.BuyItem(aPackage.mInfo);
                    // Handlers are added only for this animation and removed in
                    // OnOnAllDooberDoneSoft, so arrivals are counted only while a purchase plays.
                    m_SoftCurrencyDoobers.OnDooberArrive += OnOnDooberArriveSoft;
                    m_SoftCurrencyDoobers.OnAllDooberDone += OnOnAllDooberDoneSoft;

                    // Places the doobers at the last pressed soft slot, so they burst from the
                    // button the player tapped.
                    m_SoftCurrencyDoobers.transform.position = m_SoftPackage[mLastSCButtonIndex].m_Button.transform.position;

                    com.garrarel.snowstorm.toa.module.shop.component.data.ShopItem tShopItem = MonoSingleton<DataManager>.Instance.GetShopItemByTemplateId(aPackage.mInfo.mShopItemTemplateId);
                    // Doober count and total quantity come from the shop item template, not from
                    // the package copy.
                    m_SoftCurrencyDoobers.Play(tShopItem.doobersQuantity, tShopItem.quantity);
                    MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ExplosionCoin.ToString(), 1f, 0f, 0f);
                }
                else
                {
                    PopupNotEnoughHC.SPopupConfig tPopupConfig;
                    tPopupConfig.mCallback = OnNotEnoughHCCallback;
                    MonoSingleton<SceneManager>.Instance.ShowScreenWithInfo(EScreen.POPUP_NotEnoughHC, tPopupConfig);
                }
            }
            else
            {
                //HC
                MonoSingleton<InAppPurchase.InAppStore>.Instance.BuyProduct(aPackage.mInfo.mUnifiedProductID);                
            }
        }

        /// <summary>
        /// Sends a final currency refresh once every doober has landed, then unhooks both handlers
        /// so a later purchase starts with a clean subscription.
        /// </summary>
        private void OnOnAllDooberDoneSoft()
        {
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);

            m_SoftCurrencyDoobers.OnDooberArrive -= OnOnDooberArriveSoft;
            m_SoftCurrencyDoobers.OnAllDooberDone -= OnOnAllDooberDoneSoft;
        }

        /// <summary>
        /// Forwards the value carried by each arriving doober, so listeners can raise the shown
        /// soft balance step by step.
        /// </summary>
        private void OnOnDooberArriveSoft(int aValue)
        {
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnIncSoftCurrency, aValue);
        }

        private void OnNotEnoughHCCallback()
        {
            SelectTab((int)ECurrency.HARD);
        }

        /// <summary>
        /// Builds one package for each UI slot, taking the shop item at the same index when one
        /// exists. Slots with no item, or every slot when the item list is null, get a placeholder
        /// with zero cost and quantity that cannot be bought. Three slots and two items give two
        /// live buttons and one disabled button.
        /// </summary>
        private IEnumerator FillPackageFromUI(List<SPackageUI> aUIReferenceList, List<com.garrarel.snowstorm.toa.module.shop.component.data.ShopItem> tItemList, List<SPackage> aPackageList)
        {
            for(int i = 0; i < aUIReferenceList.Count; ++i)
            {
                yield return null;

                SPackage tPackage = new SPackage();
                
                tPackage.m_UI.m_TextCost = aUIReferenceList[i].m_TextCost;
                tPackage.m_UI.m_TextQty = aUIReferenceList[i].m_TextQty;
                tPackage.m_UI.m_Button = aUIReferenceList[i].m_Button;
                if (tItemList != null && i < tItemList.Count)
                {
                    tPackage.mInfo.mCurrencyType = (ECurrency)tItemList[i].currencyType;
                    tPackage.mInfo.mItemType = (EItemType)tItemList[i].itemType;
                    // The cost is cast to int.
                    tPackage.mInfo.mCost = (int)tItemList[i].currencyCost;
                    tPackage.mInfo.mQuantity = tItemList[i].quantity;
                    tPackage.mInfo.mUnifiedProductID = tItemList[i].productId;
                    tPackage.mInfo.mShopItemTemplateId = tItemList[i].Id;
                    tPackage.mInfo.mIsAvailableForPurchase = true;
                }
                else
                {
                    tPackage.mInfo.mCurrencyType = ECurrency.HARD;
                    tPackage.mInfo.mItemType = EItemType.SOFT_CURRENCY;
                    tPackage.mInfo.mCost = 0;
                    tPackage.mInfo.mQuantity = 0;
                    tPackage.mInfo.mUnifiedProductID = string.Empty;
                    tPackage.mInfo.mShopItemTemplateId = string.Empty;
                    tPackage.mInfo.mIsAvailableForPurchase = false;
                }
                
                UpdatePackageVisual(tPackage);

                yield return null;
                
                //Add only when data are completed
                aPackageList.Add(tPackage);
            }
        }

        /// <summary>
        /// Takes hard packs from the first shop group only. When there are no groups, mHardPackage
        /// stays empty and every hard buy press is ignored.
        /// </summary>
        private IEnumerator InitHardPackage()
        {
            List<com.garrarel.snowstorm.toa.module.shop.component.data.Shop> tShopGroupList = MonoSingleton<DataManager>.Instance.GetAllShopGroup();
            if(tShopGroupList != null && tShopGroupList.Count > 0)
            {
                List<com.garrarel.snowstorm.toa.module.shop.component.data.ShopItem> tHardShopItemPack = MonoSingleton<DataManager>.Instance.GetShopItemFromShop(tShopGroupList[0]);
                yield return FillPackageFromUI(m_HardPackage, tHardShopItemPack, mHardPackage);
            }
        }
        
        private IEnumerator InitSoftPackage()
        {
            List<com.garrarel.snowstorm.toa.module.shop.component.data.ShopItem>  tItemList = MonoSingleton<DataManager>.Instance.GetSoftCurrencyPack();
            yield return FillPackageFromUI(m_SoftPackage, tItemList, mSoftPackage);
        }

        /// <summary>
        /// Reacts only to REAL purchases. In-game currency purchases already play their animation
        /// inside Buy.
        /// </summary>
        private void OnPurchaseCompleted(ToaStore.SPackageInfo aPackage)
        {
            if (aPackage.mCurrencyType == ECurrency.REAL)
            {
                m_HardCurrencyDoobers.transform.position = m_HardPackage[mLastHCButtonIndex].m_Button.transform.position;
                m_HardCurrencyDoobers.OnDooberArrive += OnOnDooberArriveHard;
                m_HardCurrencyDoobers.OnAllDooberDone += OnOnAllDooberDoneHard;

                com.garrarel.snowstorm.toa.module.shop.component.data.ShopItem tShopItem = MonoSingleton<DataManager>.Instance.GetShopItemByTemplateId(aPackage.mShopItemTemplateId);
                m_HardCurrencyDoobers.Play(tShopItem.doobersQuantity, tShopItem.quantity);
                MonoSingleton<AudioManager>.Instance.PlaySound(ESfx.SFX_ExplosionGem.ToString(), 1f, 0f, 0f);
            }
        }

        /// <summary>
        /// Mirrors the soft cleanup: it unhooks the hard handlers, then requests a currency
        /// refresh.
        /// </summary>
        private void OnOnAllDooberDoneHard()
        {
            m_HardCurrencyDoobers.OnDooberArrive -= OnOnDooberArriveHard;
            m_HardCurrencyDoobers.OnAllDooberDone -= OnOnAllDooberDoneHard;
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnCurrencyUpdated);
        }

        private void OnOnDooberArriveHard(int aValue)
        {
            MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnIncHardCurrency, aValue);
        }

        private void SetTitleText(string aText)
        {
            // Unity's overloaded bool check skips the write when the text component is unassigned
            // or destroyed.
            if(m_TitleScreenText)
            {
                m_TitleScreenText.text = aText;
            }
        }

        /// <summary>
        /// Writes only into the referenced UI components, so passing the struct by value still
        /// updates the screen.
        /// </summary>
        private void UpdatePackageVisual(SPackage aPackage)
        {
            if(aPackage.mInfo.mCurrencyType == ECurrency.REAL)
            {
                UnityEngine.Purchasing.Product tProduct = MonoSingleton<InAppPurchase.InAppStore>.Instance.GetProductFromUnifiedID(aPackage.mInfo.mUnifiedProductID);
                if (tProduct != null)
                {
                    // Uses the store's localized price when the product is known, and otherwise
                    // falls back to the raw configured cost.
                    aPackage.m_UI.m_TextCost.text = tProduct.metadata.localizedPriceString;
                }
                else
                {
                    aPackage.m_UI.m_TextCost.text = aPackage.mInfo.mCost.ToString();
                }
            }
            else
            {
                LocUtils.FormatDigitSeparation(aPackage.m_UI.m_TextCost, aPackage.mInfo.mCost);
            }

            LocUtils.FormatDigitSeparation(aPackage.m_UI.m_TextQty, aPackage.mInfo.mQuantity);

            // Placeholder slots end up non-interactable because they carry mIsAvailableForPurchase
            // = false.
            aPackage.m_UI.m_Button.interactable = aPackage.mInfo.mIsAvailableForPurchase;
        }
    }
}

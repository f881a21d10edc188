/*
 * Defines the game's concrete store on top of InAppStore. InitializeStore registers five
 * consumable products, and each product uses one lowercase ID shared by Google Play and the Apple
 * App Store. LaunchStore fills a dictionary of package data from the shop groups that DataManager
 * provides and turns on receipt validation, before the base class starts Unity IAP. When a
 * validated purchase arrives, UnlockContent looks the product up in that dictionary to grant
 * currency, send analytics and dispatch the global purchase event.
 */
using FrimaEngine;
using InAppPurchase;
using System.Collections.Generic;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine;

namespace toa
{
    public class ToaStore : InAppStore
    {
        /// <summary>
        /// Package data copied from a shop item; the dictionary key equals mUnifiedProductID.
        /// </summary>
        public struct SPackageInfo
		{
            public string mShopItemTemplateId;
			public int mCost;
			public ECurrency mCurrencyType;
			public bool mIsAvailableForPurchase;
			public EItemType mItemType;
			public int mQuantity;
			public string mUnifiedProductID;
		}
        public const string UNIFIED_PRODUCT_ID_PACKAGE_001 = "Package_001";
		public const string UNIFIED_PRODUCT_ID_PACKAGE_002 = "Package_002";
		public const string UNIFIED_PRODUCT_ID_PACKAGE_003 = "Package_003";
        public const string UNIFIED_PRODUCT_ID_PACKAGE_004 = "Package_004";
        public const string UNIFIED_PRODUCT_ID_PACKAGE_005 = "Package_005";

		/// <summary>
		/// Keyed by unified product ID and filled by LoadPackages; it is never cleared, so a later
		/// load only adds IDs that are not yet present.
		/// </summary>
		private Dictionary< string, SPackageInfo> mPackagesDict = new Dictionary< string, SPackageInfo>();
		
        public ToaStore()
        {
        }

		/// <summary>
		/// On a miss, aPackage is left as the caller passed it and the method returns false.
		/// </summary>
		public bool GetPackageInfoFromUnifiedProductID( string aUnifiedProductID, ref SPackageInfo aPackage )
		{
			if ( mPackagesDict.ContainsKey(aUnifiedProductID))
			{
				aPackage = mPackagesDict[ aUnifiedProductID];
				return true;
			}
			return false;
		}

        protected override void InitializeStore()
        {
            // Registration is skipped once the store is ready; the base Init calls this before
            // UnityPurchasing starts, while IsReady is still false.
            if (!IsReady)
            {
                //Product_001 item definition
                AddProduct(UNIFIED_PRODUCT_ID_PACKAGE_001, ProductType.Consumable, new IDs()
                {
                    {"package_001", GooglePlay.Name},
                    {"package_001", AppleAppStore.Name}
                });
                //Product_002 item definition
                AddProduct(UNIFIED_PRODUCT_ID_PACKAGE_002, ProductType.Consumable, new IDs()
                {
                    {"package_002", GooglePlay.Name},
                    {"package_002", AppleAppStore.Name}
                });
                //Product_003 item definition
                AddProduct(UNIFIED_PRODUCT_ID_PACKAGE_003, ProductType.Consumable, new IDs()
                {
                    {"package_003", GooglePlay.Name},
                    {"package_003", AppleAppStore.Name}
                });
                //Product_004 item definition
                AddProduct(UNIFIED_PRODUCT_ID_PACKAGE_004, ProductType.Consumable, new IDs()
                {
                    {"package_004", GooglePlay.Name},
                    {"package_004", AppleAppStore.Name}
                });
                //Product_005 item definition
                AddProduct(UNIFIED_PRODUCT_ID_PACKAGE_005, ProductType.Consumable, new IDs()
                {
                    {"package_005", GooglePlay.Name},
                    {"package_005", AppleAppStore.Name}
                });
            }
        }

        #region LocalManagement
        protected override void LaunchStore()
        {
            // Packages are loaded before validation is switched on, and both happen before
            // UnityPurchasing.Initialize in LaunchService.
            LoadCMSPackages();
            ActivateReceiptValidation(true);
		}

        /// <summary>
        /// Only soft and hard currency packages are granted; other item types return before the
        /// analytics and the event, and a product ID missing from the dictionary does nothing.
        /// </summary>
        protected override void UnlockContent(Product aProduct)
        {
            SPackageInfo tPackageInfo = new SPackageInfo();
            if (GetPackageInfoFromUnifiedProductID(aProduct.definition.id, ref tPackageInfo))
            {
                switch (tPackageInfo.mItemType)
                {
                    case EItemType.SOFT_CURRENCY:
                    case EItemType.HARD_CURRENCY:
                        MonoSingleton<DataManager>.Instance.BuyItem(tPackageInfo);
                        break;
                    default:
                        return;
                }
                MonoSingleton<DeltaDNAManager>.Instance.SendRealCurrencyTransaction(aProduct, tPackageInfo);
                MonoSingleton<EventManager>.Instance.Dispatch(EGlobalEvent.OnPurchaseCompleted, tPackageInfo);
            }
        }
        #endregion
        #region DataLoading
		private void LoadCMSPackages()
		{
			List< com.garrarel.snowstorm.toa.module.shop.component.data.Shop > tShopGroups = MonoSingleton<DataManager>.Instance.GetAllShopGroup();
			// A null group list leaves the dictionary untouched.
			if ( tShopGroups != null )
			{
				for ( int i = 0 ; i < tShopGroups.Count ; ++i )
				{
					LoadPackages(MonoSingleton<DataManager>.Instance.GetShopItemFromShop(tShopGroups[i]));
				}
			}
		}
		
		private void LoadPackages( List< com.garrarel.snowstorm.toa.module.shop.component.data.ShopItem> tItemList )
		{
			if ( tItemList != null )
			{
				for ( int i = 0 ; i < tItemList.Count ; ++i )
				{
                    // Items with an empty product ID are skipped, and the first item seen for a
                    // given ID wins: if two shop groups both list "Package_001", only the first
                    // group's cost and quantity are kept.
                    if (tItemList[i].productId != string.Empty && !mPackagesDict.ContainsKey(tItemList[i].productId))
                    {
                        SPackageInfo tPackageInfo = new SPackageInfo();
                        // Currency and item types are cast straight from the shop item's numeric
                        // fields into the game enums.
                        tPackageInfo.mCurrencyType = (ECurrency)tItemList[i].currencyType;
                        tPackageInfo.mItemType = (EItemType)tItemList[i].itemType;
                        tPackageInfo.mCost = (int)tItemList[i].currencyCost;
                        tPackageInfo.mQuantity = tItemList[i].quantity;
                        tPackageInfo.mUnifiedProductID = tItemList[i].productId;
                        tPackageInfo.mIsAvailableForPurchase = true;
                        tPackageInfo.mShopItemTemplateId = tItemList[i].Id;
						mPackagesDict.Add(tItemList[i].productId, tPackageInfo);
					}
				}
			}
		}
        #endregion
    }
}

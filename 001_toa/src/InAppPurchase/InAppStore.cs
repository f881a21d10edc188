/*
 * Wraps Unity IAP in a singleton store that subclasses fill in with products and content delivery.
 * Init builds the purchasing configuration, checks the iOS payment permission, sets the Google
 * Play key and lets the subclass register products. LaunchService then runs the subclass's
 * LaunchStore and starts UnityPurchasing, whose callbacks set the ready state and report results.
 * A single in-progress flag allows one purchase at a time and is cleared by whichever callback
 * ends that purchase. Optional local receipt validation decides whether content is unlocked, and
 * results leave through three events.
 */
using FrimaEngine;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace InAppPurchase
{
	/// <summary>
	/// Implements IStoreListener so that UnityPurchasing.Initialize can pass this instance as the
	/// receiver of the store callbacks below.
	/// </summary>
	abstract public class InAppStore : MonoSingleton<InAppStore>, IStoreListener
	{
		/// <summary>
		/// Created in Init and read later by LaunchService, AddProduct and the Apple helpers, which
		/// treat null as not yet created.
		/// </summary>
		private ConfigurationBuilder 			mConfigBuilder;
		private IStoreController 				mIAPController;
		private IExtensionProvider 				mIAPExtensions;
		/// <summary>
		/// Set true only in OnInitialized and false in OnInitializeFailed; BuyProduct,
		/// GetProductFromUnifiedID, RestoreTransactions and RefreshAppReceipt do nothing useful
		/// until it is true.
		/// </summary>
		private bool 							mIsReady			= false;
		/// <summary>
		/// True from InitiatePurchase until OnPurchaseFailed, ProcessPurchase or OnAskToBuy clears
		/// it; while it is set, BuyProduct refuses new requests.
		/// </summary>
		private bool 							mPurchaseInProgress	= false;
		/// <summary>
		/// Null means no local validation, so ProcessPurchaseValidation accepts every receipt.
		/// </summary>
		private CrossPlatformValidator 			mValidator;
        /// <summary>
        /// Serialized value passed to the Google Play configuration in Init.
        /// </summary>
        [SerializeField]
        private string                          m_AndroidPublicKey  = string.Empty;

		public delegate void IAPCompletedEvent( string aUnifiedProductID, PurchaseProcessingResult aProcessResult );
		public delegate void IAPFailedEvent( string aUnifiedProductID, PurchaseFailureReason aFailureReason );
		public delegate void IAPRestoreTransactions( bool aSuccess );
		
		public event IAPCompletedEvent  OnPurchaseCompleted;
		public event IAPFailedEvent		OnPurchaseError;
		public event IAPRestoreTransactions OnRestoreTransactionEvent;

        abstract protected void InitializeStore();
        abstract protected void LaunchStore();
        abstract protected void UnlockContent(Product aProduct);

		public bool IsReady
		{
			get { return mIsReady; }
		}
        #region Public Methods
        /// <summary>
        /// Returns true only when the purchase request was sent; the outcome arrives later through
        /// ProcessPurchase, OnPurchaseFailed or OnAskToBuy, not through this return value.
        /// </summary>
        public bool BuyProduct( string aUnifiedProductID )
		{
			InAppLog( "BuyProduct - Ready = " + mIsReady + " In Progress = " + mPurchaseInProgress );
			if ( mIsReady && !mPurchaseInProgress )
			{
				// Set before InitiatePurchase so that a second call made before any callback
				// arrives is refused.
				mPurchaseInProgress = true;
				InAppLog( "Initiate Purchase" );
				mIAPController.InitiatePurchase(aUnifiedProductID);
				return true;
			}
			if ( mPurchaseInProgress )
			{
				InAppLogWarning("InAppStore - Can't buy the product '" + aUnifiedProductID + "' because store purchase is in progress!");
			}
			else
			{
				InAppLogWarning("InAppStore - Can't buy the product '" + aUnifiedProductID + "' because store isn't initialized properly!");
			}
			return false;
		}

		/// <summary>
		/// Returns null until the store is initialized, since mIAPController is only assigned in
		/// OnInitialized.
		/// </summary>
		public Product GetProductFromUnifiedID( string aUnifiedProductID )
		{
			if ( mIsReady )
			{
				return mIAPController.products.WithID(aUnifiedProductID);
			}
			return null;
		}

		/// <summary>
		/// Order matters: LaunchStore lets the subclass prepare its data before
		/// UnityPurchasing.Initialize starts, and mConfigBuilder must already hold the products
		/// registered during Init.
		/// </summary>
		public void LaunchService()
		{
			InAppLog( "In-App Store LaunchService" );
            LaunchStore();
			UnityPurchasing.Initialize(this, mConfigBuilder);
		}
		#endregion
		public void ActivateReceiptValidation( bool aUseReceiptValidation )
		{
			if ( aUseReceiptValidation )
			{
				InAppLog("In-App Store Local Receipt Validation activated.");
				// Builds the validator from the Google Play and Apple tangle data and the bundle
				// identifier; every later ProcessPurchase uses it until validation is switched
				// off.
				mValidator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
			}
			else
			{
				InAppLog("In-App Store Local Receipt Validation deactivated.");
				mValidator = null;
			}
		}

		public void OnDestroy()
		{
			InAppLog("In App Store Destroyed");
			base.OnDestroy();
		}

		/// <summary>
		/// Store callback after a successful Initialize; purchases can start from here on.
		/// </summary>
		public void OnInitialized( IStoreController aController, IExtensionProvider aExtensions )
		{
			mIAPController 	= aController;
			mIAPExtensions 	= aExtensions;
			mIsReady 		= true;

			// Detect when an Apple purchase needs to ask the user to continue.
			InAppLog("In app Purchase Initialized! Available item to purchase will be listed:");
			
			// Apple purchase can confirm purchase later!
			if ( Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// Deferred ("ask to buy") iOS purchases are routed to OnAskToBuy, which reports
				// them as Pending.
				mIAPExtensions.GetExtension<IAppleExtensions>().RegisterPurchaseDeferredListener(OnAskToBuy);
			}
			//List all available items to validate in-store configuration
			if ( mIAPController.products.all.Length > 0 )
			{
				for ( int i = 0 ; i < mIAPController.products.all.Length ; ++i )
				{
					if ( mIAPController.products.all[i].availableToPurchase )
					{
						InAppLog( String.Join( " - ",
						                      new string[] { mIAPController.products.all[i].metadata.localizedTitle,
															mIAPController.products.all[i].metadata.localizedDescription,
							           			mIAPController.products.all[i].metadata.isoCurrencyCode,
							            mIAPController.products.all[i].metadata.localizedPrice.ToString(),
							           			mIAPController.products.all[i].metadata.localizedPriceString}) );
					}
				}
				InAppLog("Item listing completed!");
			}
			else
			{
				InAppLog("No Item Found!");
			}
		}

		/// <summary>
		/// Also reached directly from Init when iOS forbids payments; any reason other than the
		/// three named here falls to the default warning.
		/// </summary>
		public void OnInitializeFailed( InitializationFailureReason aError )
		{
			mIsReady = false;
			InAppLogWarning("In app purchase initialization failed!");
			switch( aError )
			{
				case InitializationFailureReason.AppNotKnown:
					InAppLogWarning("Is your App correctly uploaded on the relevant publisher console?");
					break;
				case InitializationFailureReason.PurchasingUnavailable:
					InAppLogWarning("Billing disabled!");
					break;
				case InitializationFailureReason.NoProductsAvailable:
					InAppLogWarning("No products available for purchase!");
					break;
				default:
					InAppLogWarning("IAP encounters an unrecoverable problem such as a misconfiguration or IAP being disabled in device settings.");
					break;
			}
		}

		/// <summary>
		/// Raises OnPurchaseError with the unified ID and clears the in-progress flag so a new
		/// purchase can start.
		/// </summary>
		public void OnPurchaseFailed( Product aProduct, PurchaseFailureReason aReason )
		{
			InAppLog("Purchase failed: " +  aProduct.definition.id);
			InAppLog( aReason.ToString() );
			if ( OnPurchaseError != null )
			{
				OnPurchaseError( aProduct.definition.id, aReason );
			}
			mPurchaseInProgress = false;
		}

		/// <summary>
		/// The in-progress flag is cleared before validation so a rejected receipt does not block
		/// later purchases. Listeners of OnPurchaseCompleted run before UnlockContent. Returns
		/// Complete whether or not validation passed, which tells Unity IAP that the transaction is
		/// finished.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs aEvent)
		{
			InAppLog("Purchase OK: " + aEvent.purchasedProduct.definition.id );
			InAppLog("Receipt: " + aEvent.purchasedProduct.receipt);
			mPurchaseInProgress	= false;

			if (ProcessPurchaseValidation(aEvent))
			{
				InAppLog("In App Store receipt is valid, give the content.");
				if ( OnPurchaseCompleted != null )
				{
					OnPurchaseCompleted( aEvent.purchasedProduct.definition.id, PurchaseProcessingResult.Complete );
				}

                UnlockContent(aEvent.purchasedProduct);

				InAppLog("In App Store PurchaseProcessingResult.Complete");
			}
			return PurchaseProcessingResult.Complete;
		}
		
		/// <summary>
		/// Returns true when no validator is set or when Validate throws nothing; a thrown
		/// exception returns false after raising OnPurchaseError.
		/// </summary>
		virtual protected bool ProcessPurchaseValidation( PurchaseEventArgs aEvent )
		{
			bool tPurchaseValidated = true;
			if ( mValidator != null )
			{
				InAppLog("In App Store initiate receipt validation");
				try
				{
					IPurchaseReceipt[] tPurchasedReceipt = mValidator.Validate(aEvent.purchasedProduct.receipt);
				}
				catch(IAPSecurityException)
				{
					InAppLogWarning("InAppStore - Invalid receipt, not unlocking content");
					if ( OnPurchaseError != null )
					{
						OnPurchaseError( aEvent.purchasedProduct.definition.id, PurchaseFailureReason.SignatureInvalid );
					}
					tPurchaseValidated = false;
				}
				catch( Exception e )
				{
					InAppLogWarning( e.StackTrace );
					if ( OnPurchaseError != null )
					{
						OnPurchaseError( aEvent.purchasedProduct.definition.id, PurchaseFailureReason.Unknown );
					}
					tPurchaseValidated = false;
				}
			}
			return tPurchaseValidated;
		}		
		#region Protected
		/// <summary>
		/// Only takes effect before UnityPurchasing.Initialize reads the builder, so subclasses
		/// call it from InitializeStore; mConfigBuilder must exist, which Init ensures.
		/// </summary>
		protected void AddProduct( string tUnifiedProductID, ProductType aType, IDs aStoreId )
		{
			mConfigBuilder.AddProduct( tUnifiedProductID, aType, aStoreId );
		}

		/// <summary>
		/// When iOS forbids payments, the method returns early: the Google Play key is not set and
		/// InitializeStore is never called, so no products are registered.
		/// </summary>
		override protected void Init()
		{
			InAppLog( "In App Store Init" );
			StandardPurchasingModule tStandardPurchasingModule = StandardPurchasingModule.Instance();
			mConfigBuilder = ConfigurationBuilder.Instance(tStandardPurchasingModule);

			//Check if In-App purchase is enabled.
			if ( Application.platform == RuntimePlatform.IPhonePlayer &&
               !mConfigBuilder.Configure<IAppleConfiguration>().canMakePayments )        
			{
				InAppLog("In App Purchase is prohibited on this device");
                OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
				return;
			}

            // Configure Android Public Key
            mConfigBuilder.Configure<IGooglePlayConfiguration>().SetPublicKey(m_AndroidPublicKey); 
            // Iterate through our list of Products and register them with the Product Catalog.
            InitializeStore();
        }

		private void InAppLog( string aMessage )
		{
		}

		private void InAppLogWarning( string aMessage )
		{
		}
        #endregion
        #region Apple Specifics
		/// <summary>
		/// Returns true only when the running platform equals aPlatform.
		/// </summary>
		private bool IsAuthorizedPlatform( RuntimePlatform aPlatform, string aMethodName )
		{
            if (Application.platform != aPlatform)
			{
                StringBuilder tStringBuilder = new StringBuilder();
                tStringBuilder.Append("In-App Store, method").Append(aMethodName).Append(" can only be used on platform ").Append(aPlatform).Append(".");
				return false;
			}
			return true;
		}

        //Returns whether the user is allowed to make payments.
        public bool CanMakePayment()
        {
            // Off iOS the method returns true without checking anything; on iOS it reads
            // canMakePayments, or returns false when the builder was not yet created.
            if (!IsAuthorizedPlatform(RuntimePlatform.IPhonePlayer, "CanMakePayment"))
            {
                return true;
            }
            if (mConfigBuilder != null)
			{
				return mConfigBuilder.Configure<IAppleConfiguration>().canMakePayments;
			}
			else
            {
                InAppLog("In-App Store ConfigBuilder not initialized, could not tell if payment are authorized.");
				return false;
			}
        }

        /// <summary>
        /// Called by the Apple extension for deferred purchases: it clears the in-progress flag and
        /// reports Pending through OnPurchaseCompleted, and no content is unlocked here.
        /// </summary>
        virtual protected void OnAskToBuy( Product aProduct )
        {
			mPurchaseInProgress	= false;
			InAppLog("In-App Store iOS ask to buy for product: " + aProduct.definition.id);
			if ( OnPurchaseCompleted != null )
			{
				OnPurchaseCompleted( aProduct.definition.id, PurchaseProcessingResult.Pending );
			}
        }

        /// <summary>
        /// Does nothing off iOS or before initialization, so OnRestoreTransactionEvent is raised
        /// only when the request was actually made.
        /// </summary>
        public void RestoreTransactions()
        {
            if (!IsAuthorizedPlatform(RuntimePlatform.IPhonePlayer, "RestoreTransactions"))
            {
                return;
            }

            if (mIsReady)
            {
                mIAPExtensions.GetExtension<IAppleExtensions>().RestoreTransactions(OnRestoreTransactions);
            }
        }
        
        /// <summary>
        /// Forwards the Apple restore result to OnRestoreTransactionEvent listeners.
        /// </summary>
        virtual protected void OnRestoreTransactions(bool aResult)
        {
            InAppLog(aResult ? "In-App Store Sucessfully restored transaction." : "In-App Store Failed to restore transaction.");
			if ( OnRestoreTransactionEvent != null )
			{
				OnRestoreTransactionEvent( aResult );
			}
		}

        /// <summary>
        /// Returns an empty string off iOS or when the builder does not exist yet.
        /// </summary>
        public string GetAppReceipt()
        {
            if (!IsAuthorizedPlatform(RuntimePlatform.IPhonePlayer, "GetAppReceipt"))
            {
                return string.Empty;
            }

            if (mConfigBuilder != null)
            {
                return mConfigBuilder.Configure<IAppleConfiguration>().appReceipt;
            }
			else
            {
                InAppLog("In-App Store ConfigBuilder not initialized, could not return app receipt.");
				return string.Empty;
			}
        }

        /// <summary>
        /// Nothing happens off iOS or before initialization; otherwise the Apple extension calls
        /// back OnAppReceiptRefreshed or OnAppReceiptRefreshFailed.
        /// </summary>
        public void RefreshAppReceipt()
        {
            if (!IsAuthorizedPlatform(RuntimePlatform.IPhonePlayer, "RefreshAppReceipt"))
            {
                return;
            }
            
            if (mIsReady)
            {
                mIAPExtensions.GetExtension<IAppleExtensions>().RefreshAppReceipt(OnAppReceiptRefreshed, OnAppReceiptRefreshFailed);
            }
        }
        
        virtual protected void OnAppReceiptRefreshed(string aReceipt)
		{
			InAppLog("In-App Store AppReceipt was successfully refreshed.");
		}

        virtual protected void OnAppReceiptRefreshFailed()
		{
			InAppLog("In-App Store AppReceipt was successfully refreshed.");
		}
        #endregion
    }
}

// Stand-in for Unity IAP's UnityEngine.Purchasing API (not Unity's code): a store that never initializes and never pays
// (a test's own call may open it and report a purchase; the receipt validator still refuses every receipt).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable = 0,
        NonConsumable = 1,
        Subscription = 2
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable = 0,
        NoProductsAvailable = 1,
        AppNotKnown = 2
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable = 0,
        ExistingPurchasePending = 1,
        ProductUnavailable = 2,
        SignatureInvalid = 3,
        UserCancelled = 4,
        PaymentDeclined = 5,
        DuplicateTransaction = 6,
        Unknown = 7
    }

    public enum PurchaseProcessingResult
    {
        Complete = 0,
        Pending = 1
    }

    public static class AppleAppStore
    {
        public const string Name = "AppleAppStore";
    }

    public static class GooglePlay
    {
        public const string Name = "GooglePlay";
    }

    /// <summary>Store-specific ids of a product: <c>new IDs { { "sku", GooglePlay.Name } }</c>.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> m_Ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
            {
                m_Ids[store] = id;
            }
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => m_Ids.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public ProductDefinition(string id, ProductType type) : this(id, id, type)
        {
        }

        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
        public bool enabled => true;
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }

        public ProductMetadata() : this("", "", "", "", 0m)
        {
        }

        public string localizedPriceString { get; }
        public string localizedTitle { get; }
        public string localizedDescription { get; }
        public string isoCurrencyCode { get; }
        public decimal localizedPrice { get; }
    }

    /// <summary>
    /// A product; never available to purchase and without a receipt, except in the store a test opened
    /// (UnityPurchasing.OpenForTests), where a purchase the test reported paid carries the test's receipt.
    /// </summary>
    public class Product
    {
        public Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata ?? new ProductMetadata();
        }

        internal Product(ProductDefinition definition, bool available, string receipt) : this(definition, null)
        {
            availableToPurchase = available;
            this.receipt = receipt;
        }

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; }
        public bool availableToPurchase { get; }
        /// <summary>
        /// Always null, even for a product reported as bought; in Unity IAP a purchased product
        /// carries the store's transaction id.
        /// </summary>
        public string transactionID => null;
        public bool hasReceipt => receipt != null;
        public string receipt { get; }
    }

    public class ProductCollection
    {
        private readonly Product[] m_Products;

        public ProductCollection(IEnumerable<Product> products)
        {
            m_Products = products.ToArray();
        }

        public Product[] all => m_Products;

        public HashSet<Product> set => new HashSet<Product>(m_Products);

        public Product WithID(string id) => m_Products.FirstOrDefault(p => p.definition.id == id);

        public Product WithStoreSpecificID(string id) => m_Products.FirstOrDefault(p => p.definition.storeSpecificId == id);
    }

    public class PurchaseEventArgs
    {
        public PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(string productId);

        void InitiatePurchase(Product product);

        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);

        void RegisterPurchaseDeferredListener(Action<Product> callback);

        void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
    }

    public interface IStoreConfiguration
    {
    }

    public interface IAppleConfiguration : IStoreConfiguration
    {
        string appReceipt { get; }

        bool canMakePayments { get; }
    }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product i, PurchaseFailureReason p);

        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IPurchasingModule
    {
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance() => s_Instance;
    }

    /// <summary>Products to register, and the per-store settings (payments refused, no receipt).</summary>
    public class ConfigurationBuilder
    {
        private sealed class Settings : IAppleConfiguration, IGooglePlayConfiguration
        {
            /// <summary>
            /// Fixed values: the receipt is always empty and payments are always refused, where
            /// Unity IAP reports what the device's App Store says.
            /// </summary>
            public string appReceipt => "";
            public bool canMakePayments => false;
            public string GooglePublicKey;

            public void SetPublicKey(string key)
            {
                GooglePublicKey = key;
            }
        }

        private readonly Settings m_Settings = new Settings();
        private readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        /// <summary>
        /// The modules are ignored and no store is set up, unlike Unity IAP, where the module
        /// chooses and configures the platform store.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public HashSet<ProductDefinition> products => new HashSet<ProductDefinition>(m_Products);

        /// <summary>
        /// One shared settings object serves both configuration interfaces, so a key given to
        /// SetPublicKey is only kept and never used for any check.
        /// </summary>
        public T Configure<T>() where T : IStoreConfiguration
        {
            return (T)(object)m_Settings;
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_Products.Add(new ProductDefinition(id, type));
            return this;
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // Only the first store's id is kept, whichever store it names; Unity IAP uses the id
            // that matches the store actually running.
            string storeId = storeIDs?.Select(p => p.Value).FirstOrDefault() ?? id;
            m_Products.Add(new ProductDefinition(id, storeId, type));
            return this;
        }
    }

    /// <summary>
    /// The store never becomes available: Initialize reports
    /// InitializationFailureReason.PurchasingUnavailable to the listener on the next frame. Only a test's own call
    /// changes that (OpenForTests, ReportNextPurchaseForTests); HostLoop.Reset closes it again.
    /// </summary>
    public static class UnityPurchasing
    {
        /// <summary>The listeners passed to Initialize (host/test inspection).</summary>
        public static readonly List<IStoreListener> Listeners = new List<IStoreListener>();

        private static bool s_OpenForTests;
        private static readonly Queue<string> s_ReceiptsForTests = new Queue<string>();

        /// <summary>
        /// Tests only: the next Initialize succeeds with the registered products. A purchase started there is then
        /// declined (PaymentDeclined) on the next frame, unless ReportNextPurchaseForTests gave it a receipt.
        /// </summary>
        public static void OpenForTests()
        {
            s_OpenForTests = true;
        }

        /// <summary>
        /// Tests only: the next purchase in the opened store is reported as made (ProcessPurchase) with this receipt.
        /// The receipt check stays: CrossPlatformValidator refuses every receipt.
        /// </summary>
        public static void ReportNextPurchaseForTests(string receipt)
        {
            lock (s_ReceiptsForTests)
            {
                s_ReceiptsForTests.Enqueue(receipt ?? "");
            }
        }

        /// <summary>Forgets the listeners and closes the store a test opened (HostLoop.Reset).</summary>
        public static void Reset()
        {
            Listeners.Clear();
            s_OpenForTests = false;
            lock (s_ReceiptsForTests)
            {
                s_ReceiptsForTests.Clear();
            }
        }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }
            Listeners.Add(listener);
            if (s_OpenForTests && builder != null)
            {
                var store = new TestStore(listener, builder.products);
                HostLoop.RunNextFrame(() => listener.OnInitialized(store, store));
                return;
            }
            HostLoop.RunNextFrame(() => listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable));
        }

        /// <summary>
        /// Empty body: nothing is cleared here, whereas Unity IAP clears the store's transaction
        /// log.
        /// </summary>
        public static void ClearTransactionLog()
        {
        }

        private static string TakeReceipt()
        {
            lock (s_ReceiptsForTests)
            {
                return s_ReceiptsForTests.Count > 0 ? s_ReceiptsForTests.Dequeue() : null;
            }
        }

        /// <summary>The store a test opened: it answers on the next frame, and pays only what the test reported.</summary>
        private sealed class TestStore : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener m_Listener;

            public TestStore(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
            {
                m_Listener = listener;
                products = new ProductCollection(definitions.Select(d => new Product(d, true, null)));
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(string productId)
            {
                Product product = products.WithID(productId) ?? new Product(new ProductDefinition(productId, ProductType.Consumable), false, null);
                InitiatePurchase(product);
            }

            public void InitiatePurchase(Product product)
            {
                HostLoop.RunNextFrame(() =>
                {
                    if (!product.availableToPurchase)
                    {
                        m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                        return;
                    }
                    string receipt = TakeReceipt();
                    if (receipt == null)
                    {
                        m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                        return;
                    }
                    m_Listener.ProcessPurchase(new PurchaseEventArgs(new Product(product.definition, true, receipt)));
                });
            }

            /// <summary>
            /// Empty body: confirming a pending purchase does nothing and sends the listener no
            /// further callback.
            /// </summary>
            public void ConfirmPendingPurchase(Product product)
            {
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                // Always null, so code that asks for IAppleExtensions or any other extension gets
                // null; Unity IAP gives the extension object of the current store.
                return default(T);
            }
        }
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException()
        {
        }

        public IAPSecurityException(string message) : base(message)
        {
        }
    }

    public class InvalidSignatureException : IAPSecurityException
    {
        public InvalidSignatureException() : base("Receipt signature refused.")
        {
        }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
        string transactionID { get; }
        DateTime purchaseDate { get; }
    }

    /// <summary>Refuses every receipt: Validate always throws.</summary>
    public class CrossPlatformValidator
    {
        /// <summary>
        /// Both constructors ignore their keys and bundle ids.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string googleBundleId, string appleBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            throw new InvalidSignatureException();
        }
    }

    /// <summary>The store key a build would carry in hidden form; the stand-in holds none.</summary>
    public static class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    /// <summary>The store certificate a build would carry in hidden form; the stand-in holds none.</summary>
    public static class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }
}

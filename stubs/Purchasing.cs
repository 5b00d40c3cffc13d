// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service that answers unpaid: the store's catalogue
// is given by the host or a test, and a payment goes through only once a test's own call sets PaymentsApproved.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing {
    public enum AppStore { NotSpecified, GooglePlay, AppleAppStore }

    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum InitializationFailureReason { NoProductsAvailable }

    public enum PurchaseFailureReason { PaymentDeclined }

    public enum PurchaseProcessingResult { Complete }

    public interface IStoreListener {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider {
        T GetExtension<T>() where T : class;
    }

    public interface IAppleExtensions {
        void RestoreTransactions(Action<bool> callback);
    }

    public class StandardPurchasingModule {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    //store → the product's id in that store
    public class IDs : Dictionary<AppStore, string> {
        public void Add(string id, AppStore store) { Add(store, id); }
    }

    public class ConfigurationBuilder {
        internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            // Keeps only the first id in storeIDs whatever store is running, unlike Unity IAP,
            // which uses the id for the current store.
            m_products.Add(new ProductDefinition() { id = id, storeSpecificId = storeIDs.Values.First(), type = type });
            return this;
        }
    }

    public class ProductDefinition {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
        public ProductType type { get; internal set; }
        public bool enabled { get { return true; } }
        public PayoutDefinition payout { get; }
        public IEnumerable<PayoutDefinition> payouts { get; }
    }

    public class PayoutDefinition {
        public string type { get; }
        public string typeString { get; }
        public string subtype { get; }
        public double quantity { get; }
        public string data { get; }
    }

    public class ProductMetadata {
        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }

        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal price)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            localizedPrice = price;
        }
    }

    public class Product {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }
    }

    public class ProductCollection {
        internal List<Product> m_all;

        public Product WithID(string id) => m_all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs {
        public Product purchasedProduct { get; internal set; }
    }

    public static class UnityPurchasing {
        //the store's catalogue: store-specific id → price and title
        public static Dictionary<string, ProductMetadata> Catalogue = new Dictionary<string, ProductMetadata>();
        public static bool PaymentsApproved;

        /// <summary>
        /// Answers before returning, where Unity IAP initializes asynchronously; products whose
        /// store id is not in Catalogue are dropped, and with none left initialization fails.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var products = builder.m_products.Where(d => Catalogue.ContainsKey(d.storeSpecificId))
                .Select(d => new Product() { definition = d, metadata = Catalogue[d.storeSpecificId] }).ToList();
            if (products.Count == 0) {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }

            var store = new Store() { m_listener = listener, products = new ProductCollection() { m_all = products } };
            listener.OnInitialized(store, store);
        }
    }

    internal class Store : IStoreController, IExtensionProvider, IAppleExtensions {
        internal IStoreListener m_listener;

        public ProductCollection products { get; internal set; }

        /// <summary>
        /// Calls the listener at once and ignores what ProcessPurchase returns, whereas Unity IAP
        /// keeps a purchase pending when it returns Pending.
        /// </summary>
        public void InitiatePurchase(Product product)
        {
            if (!UnityPurchasing.PaymentsApproved) {
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }

            product.transactionID = Guid.NewGuid().ToString("N");
            product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\"}";
            m_listener.ProcessPurchase(new PurchaseEventArgs() { purchasedProduct = product });
        }

        public T GetExtension<T>() where T : class => this as T;

        /// <summary>
        /// Replays only receipts made by InitiatePurchase in this run, since none are kept between
        /// runs, then reports success.
        /// </summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (var product in products.m_all.Where(p => p.hasReceipt))
                m_listener.ProcessPurchase(new PurchaseEventArgs() { purchasedProduct = product });
            callback(true);
        }
    }
}

// Stand-ins for Unity's analytics and in-app purchasing services (no registry serves them; no
// service is reached). Analytics logs each event. The store answers on a later frame, as the real
// one answers asynchronously, and it answers unpaid: only a test's own call can make it pay.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName) => CustomEvent(customEventName, new Dictionary<string, object>());

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) =>
            Debug.Log($"analytics: {customEventName} {string.Join(", ", eventData.Select(e => e.Key + "=" + e.Value))}");
    }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid,
        UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown
    }

    public interface IPurchasingModule { }

    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> products = new List<Product>();

        /// <summary>The product with that id, else null.</summary>
        public Product WithID(string id) => products.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> definitions = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(IPurchasingModule first) => new ConfigurationBuilder();

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            definitions.Add(new ProductDefinition { id = id, storeSpecificId = id });
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>On a later frame, reports OnInitialized with the added products, each available at a
        /// placeholder price.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            Store store = new Store(listener);
            foreach (ProductDefinition definition in builder.definitions)
            {
                store.products.products.Add(new Product
                {
                    definition = definition,
                    metadata = new ProductMetadata { localizedPriceString = "$0.99" },
                    availableToPurchase = true,
                });
            }
            Engine.Later(() => listener.OnInitialized(store, store));
        }
    }

    internal class Store : IStoreController, IExtensionProvider
    {
        /// <summary>False (unpaid) on every launch; only a test's own call sets it.</summary>
        internal static bool pays;

        private readonly IStoreListener listener;

        public Store(IStoreListener listener) { this.listener = listener; }

        public ProductCollection products { get; } = new ProductCollection();

        /// <summary>On a later frame: PaymentDeclined, or ProcessPurchase when a test set the store to pay.</summary>
        public void InitiatePurchase(Product product) => Engine.Later(() =>
        {
            if (pays) listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
            else listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        });
    }
}

namespace UnityEngine.Purchasing.Security
{
    /// <summary>PurchaseManager names this namespace and uses nothing of it; receipts are not validated here.</summary>
    public static class ReceiptValidation { }
}

// Stand-in for UnityEngine.Purchasing (the in-app store): a store that answers unpaid. Every
// purchase fails with PaymentDeclined unless a test sets StandInStore.Pays; prices come from the
// catalogue handed to StandInStore.SetCatalogue before UnityPurchasing.Initialize.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable = 0 }
    public enum PurchaseProcessingResult { Complete = 0, Pending = 1 }
    public enum PurchaseFailureReason { PurchasingUnavailable = 0, ExistingPurchasePending = 1, PaymentDeclined = 5 }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider { }
    public interface IPurchasingModule { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();
        StandardPurchasingModule() { }
        public static StandardPurchasingModule Instance() { return s_Instance; }
    }

    public class ConfigurationBuilder
    {
        readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();
        ConfigurationBuilder() { }
        /// <summary>
        /// The modules are ignored here; in Unity IAP the module passed in picks the store
        /// implementation that the builder configures.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }
        public HashSet<ProductDefinition> products { get { return new HashSet<ProductDefinition>(m_Products); } }
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            if (!m_Products.Any(p => p.id == id)) m_Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = storeSpecificId = id; this.type = type; }
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString; localizedTitle = title; localizedDescription = description;
            isoCurrencyCode = currencyCode; this.localizedPrice = localizedPrice;
        }
        public string localizedPriceString { get; private set; }
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata) { this.definition = definition; this.metadata = metadata; }
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        /// <summary>
        /// Always true in this stub; in Unity IAP the store sets it for each product once it has
        /// fetched the product list.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        readonly Product[] m_Products;
        internal ProductCollection(Product[] products) { m_Products = products; }
        public Product WithID(string id) { return m_Products.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; private set; }
    }

    public abstract class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var defs = builder.products.ToArray();
            if (defs.Length == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
            var store = new StandInStore.Controller(listener, defs.Select(d => new Product(d, StandInStore.Metadata(d.id))).ToArray());
            // OnInitialized, like OnInitializeFailed above, runs inside Initialize before it
            // returns; Unity IAP initializes asynchronously and calls the listener later.
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The stand-in store's controls, for a test's own calls. Nothing else makes it pay.</summary>
    public static class StandInStore
    {
        /// <summary>When true, purchases are paid and reach ProcessPurchase; false (the default) makes
        /// every purchase fail with PaymentDeclined.</summary>
        public static bool Pays;
        static Dictionary<string, ProductMetadata> s_Catalogue = new Dictionary<string, ProductMetadata>();
        static int s_Transactions;

        /// <summary>Sets the store's prices, read by UnityPurchasing.Initialize. Products missing
        /// here are still listed, with empty price text, price 0 and no currency.</summary>
        public static void SetCatalogue(params (string id, string localizedPriceString, decimal price, string isoCurrencyCode)[] products)
        {
            // The product id doubles as the localized title, and the description is left empty; a
            // real store supplies both.
            s_Catalogue = products.ToDictionary(p => p.id, p => new ProductMetadata(p.localizedPriceString, p.id, "", p.isoCurrencyCode, p.price));
        }

        internal static ProductMetadata Metadata(string id)
        {
            ProductMetadata m;
            if (!s_Catalogue.TryGetValue(id, out m)) return new ProductMetadata("", "", "", "", 0m);
            return new ProductMetadata(m.localizedPriceString, m.localizedTitle, m.localizedDescription, m.isoCurrencyCode, m.localizedPrice);
        }

        internal static void Reset() { Pays = false; s_Catalogue = new Dictionary<string, ProductMetadata>(); s_Transactions = 0; }

        internal class Controller : IStoreController, IExtensionProvider
        {
            readonly IStoreListener m_Listener;
            readonly HashSet<Product> m_Pending = new HashSet<Product>();
            internal Controller(IStoreListener listener, Product[] products) { m_Listener = listener; this.products = new ProductCollection(products); }

            public ProductCollection products { get; private set; }
            public void InitiatePurchase(Product product) { InitiatePurchase(product, ""); }
            public void InitiatePurchase(Product product, string payload)
            {
                if (product == null) { Debug.LogError("Trying to purchase null Product"); return; }
                if (m_Pending.Contains(product)) { m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending); return; }
                if (!Pays) { m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                product.transactionID = "standin-" + (++s_Transactions);
                product.receipt = "{\"Store\":\"fake\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + payload + "\"}";
                // The controller has no ConfirmPendingPurchase, unlike Unity IAP's
                // IStoreController, so a product left Pending stays in m_Pending and each later
                // purchase of it fails with ExistingPurchasePending.
                if (m_Listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending) m_Pending.Add(product);
            }
        }
    }
}

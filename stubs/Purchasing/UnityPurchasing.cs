// Stand-in for Unity IAP (UnityEngine.Purchasing, the app stores' billing service). Initialize
// answers at once with a store holding the products it was given (fake-store metadata: 0.01 USD).
// Every purchase is declined (OnPurchaseFailed, PaymentDeclined) unless a test has called
// UnityPurchasing.PayNextPurchase(): then that one purchase is paid and ProcessPurchase gets the
// product with a receipt {"Store":"fake","TransactionID":<unique>,"Payload":""}. A paid purchase
// left Pending stays with the store until ConfirmPendingPurchase, and the next Initialize that
// lists its product hands it to ProcessPurchase again, as stores redeliver unfinished purchases.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Initialize here never fails, so OnInitializeFailed is never called; Unity calls it when the
    /// store cannot be reached or lists no products.
    /// </summary>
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

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public sealed class StandardPurchasingModule : IPurchasingModule
    {
        static readonly StandardPurchasingModule instance = new StandardPurchasingModule();
        public static StandardPurchasingModule Instance() { return instance; }
    }

    public sealed class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

        /// <summary>
        /// The modules passed in are ignored and the builder starts empty, whereas Unity builds its
        /// configuration from the given purchasing module.
        /// </summary>
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public sealed class ProductDefinition
    {
        internal ProductDefinition(string id, ProductType type) { this.id = storeSpecificId = id; this.type = type; }
        public string id { get; }
        public string storeSpecificId { get; }
        public ProductType type { get; }
    }

    public sealed class ProductMetadata
    {
        public decimal localizedPrice { get { return 0.01m; } }
        public string isoCurrencyCode { get { return "USD"; } }
    }

    public sealed class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// Always true in this stub; Unity reports false for a product the store does not know or
        /// sell.
        /// </summary>
        public bool availableToPurchase { get { return true; } }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public sealed class ProductCollection
    {
        internal ProductCollection(Product[] all) { this.all = all; }
        public Product[] all { get; }
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public sealed class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        static bool payNext;
        // paid purchases not yet confirmed: product id and receipt
        static readonly List<(string id, string transactionID, string receipt)> unfinished = new List<(string, string, string)>();

        /// <summary>For tests only: the next purchase is paid instead of declined.</summary>
        public static void PayNextPurchase() { payNext = true; }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var controller = new Controller(listener, builder.products.Select(d => new Product(d)).ToArray());
            listener.OnInitialized(controller, new Extensions());
            foreach (var u in unfinished.ToList())
            {
                var product = controller.products.WithID(u.id);
                if (product == null) continue;
                product.transactionID = u.transactionID;
                product.receipt = u.receipt;
                controller.Process(product);
            }
        }

        sealed class Extensions : IExtensionProvider { }

        sealed class Controller : IStoreController
        {
            readonly IStoreListener listener;
            public ProductCollection products { get; }

            public Controller(IStoreListener listener, Product[] all) { this.listener = listener; products = new ProductCollection(all); }

            public void InitiatePurchase(Product product)
            {
                // No check is made for a purchase already under way, so two purchases can start
                // one after the other, unlike Unity, which fails the second with
                // ExistingPurchasePending.
                if (!payNext) { listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined); return; }
                payNext = false;
                product.transactionID = Guid.NewGuid().ToString("N");
                product.receipt = "{\"Store\":\"fake\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"\"}";
                unfinished.Add((product.definition.id, product.transactionID, product.receipt));
                Process(product);
            }

            public void Process(Product product)
            {
                if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                    ConfirmPendingPurchase(product);
            }

            public void ConfirmPendingPurchase(Product product)
            {
                unfinished.RemoveAll(u => u.transactionID == product.transactionID);
            }
        }
    }
}

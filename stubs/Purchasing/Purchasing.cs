// Stand-in for Unity IAP (UnityEngine.Purchasing): a local store built from the game's ConfigurationBuilder. It
// answers on a later frame, fails when the host has "offline", takes the store ids of Application.platform (Apple
// on iPhone, else Google Play), prices each product from its id in the host's "currency" (fallback USD) and never
// takes payment: every purchase is declined unless a test calls UnityPurchasing.TestCompletePurchase (stand-in only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Stubs;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// Calls that would reach a store queue their answer with LaterFrames, and the last controller
    /// to initialize successfully is kept in the shared LaterFrames state, where
    /// TestCompletePurchase finds it.
    /// </summary>
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IPurchasingModule { }
    public interface IExtensionProvider { }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
    }

    public static class AppleAppStore { public const string Name = "AppleAppStore"; }
    public static class GooglePlay { public const string Name = "GooglePlay"; }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> byStore = new Dictionary<string, string>();
        public void Add(string id, params string[] stores) { foreach (string s in stores) byStore[s] = id; }
        internal string For(string store, string fallback) { string id; return byStore.TryGetValue(store, out id) ? id : fallback; }
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return byStore.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductDefinition(string id, string storeSpecificId) { this.id = id; this.storeSpecificId = storeSpecificId; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; private set; }
        public string isoCurrencyCode { get; private set; }
        public decimal localizedPrice { get; private set; }

        internal ProductMetadata(string productId)
        {
            // Unity IAP takes price and currency from the store, but here the price comes from the
            // id. Trailing digits d give n = d - 1; with no trailing digits, n is the sum of the
            // id's character codes. The price is round(2^(n mod 7) x 1.25) - 0.01, so "gems3"
            // gives n = 2, 4 x 1.25 = 5, shown as $4.99.
            int n = 0;
            string digits = new string(productId.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            if (digits.Length == 0) foreach (char c in productId) n += c; else n = int.Parse(digits) - 1;
            localizedPrice = Math.Round((decimal)Math.Pow(2, n % 7) * 1.25m, 0) - 0.01m;
            isoCurrencyCode = HostSettings.Get("currency", "USD").ToUpperInvariant();
            string amount = localizedPrice.ToString("0.00", CultureInfo.InvariantCulture);
            localizedPriceString = isoCurrencyCode == "USD" ? "$" + amount : amount + " " + isoCurrencyCode;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; internal set; }
        public bool hasReceipt { get { return receipt != null; } }
        public string receipt { get; internal set; }
        internal Product(ProductDefinition d) { definition = d; metadata = new ProductMetadata(d.id); availableToPurchase = true; }
    }

    public class ProductCollection
    {
        public Product[] all { get; private set; }
        internal ProductCollection(Product[] products) { all = products; }
        public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class ConfigurationBuilder
    {
        public HashSet<ProductDefinition> products { get; private set; }
        ConfigurationBuilder() { products = new HashSet<ProductDefinition>(); }
        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            products.RemoveWhere(p => p.id == id);
            products.Add(new ProductDefinition(id, storeIDs == null ? id : storeIDs.For(UnityPurchasing.StoreName, id)));
            return this;
        }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product p) { purchasedProduct = p; }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public class UnityPurchasing : IStoreController, IExtensionProvider
    {
        class Store { public UnityPurchasing controller; public int transactions; }

        readonly IStoreListener listener;
        readonly List<Product> pending = new List<Product>();
        public ProductCollection products { get; private set; }

        UnityPurchasing(IStoreListener listener, ConfigurationBuilder builder)
        {
            this.listener = listener;
            products = new ProductCollection(builder.products.Select(d => new Product(d)).ToArray());
        }

        static bool Offline { get { return HostSettings.Get("offline", "false") != "false"; } }
        internal static string StoreName { get { return Application.platform == RuntimePlatform.IPhonePlayer ? AppleAppStore.Name : GooglePlay.Name; } }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            UnityPurchasing c = new UnityPurchasing(listener, builder);
            LaterFrames.Add(() =>
            {
                if (Offline)
                    listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
                else if (c.products.all.Length == 0)
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                else
                {
                    LaterFrames.State<Store>().controller = c;
                    Debug.Log("[Store] initialized with " + c.products.all.Length + " products");
                    listener.OnInitialized(c, c);
                }
            });
        }

        public void InitiatePurchase(string productId) { InitiatePurchase(products.WithID(productId)); }

        public void InitiatePurchase(Product product)
        {
            if (product == null) return;
            Debug.Log("[Store] purchase of " + product.definition.storeSpecificId + " for " + product.metadata.localizedPriceString + " requested");
            bool busy = pending.Contains(product);
            if (!busy) pending.Add(product);
            LaterFrames.Add(() =>
            {
                if (!busy && !pending.Remove(product)) return;
                listener.OnPurchaseFailed(product, busy ? PurchaseFailureReason.ExistingPurchasePending :
                    Offline ? PurchaseFailureReason.PurchasingUnavailable :
                    !product.availableToPurchase ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PaymentDeclined);
            });
        }

        public static void TestCompletePurchase(string productId)
        {
            Store s = LaterFrames.State<Store>();
            Product p = s.controller == null ? null : s.controller.products.WithID(productId);
            if (p == null) throw new InvalidOperationException("store not initialized or no product " + productId);
            s.controller.pending.Remove(p);
            p.receipt = "{\"Store\":\"" + StoreName + "\",\"TransactionID\":\"T" + (++s.transactions) + "\",\"Payload\":\"" + p.definition.storeSpecificId + "\"}";
            // The Complete or Pending answer from ProcessPurchase is discarded, and the product
            // keeps its receipt either way; in Unity IAP a Pending answer keeps the purchase open
            // until ConfirmPendingPurchase is called.
            s.controller.listener.ProcessPurchase(new PurchaseEventArgs(p));
        }
    }
}

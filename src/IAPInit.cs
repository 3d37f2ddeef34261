/*
 * Registers the game's in-app products with Unity Purchasing and serves as the single entry point
 * for reading product data and starting purchases. Start reads each product's store reference from
 * the InAppPurchases rows on the "Data" object and begins asynchronous initialization. Until
 * OnInitialized arrives, GetProduct returns null and Purchase does nothing. Purchase stores the
 * caller's callback, which ProcessPurchase or OnPurchaseFailed later calls with the outcome, so
 * one purchase should be in flight at a time.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using Google2u;

public class IAPInit : MonoBehaviour, IStoreListener {
    public delegate void PurchaseCallback(string id, bool success);

    private IStoreController controller;
    private IExtensionProvider extensions;

    /// <summary>
    /// Holds only the callback of the latest Purchase; a newer request replaces it.
    /// </summary>
    private PurchaseCallback callback;

    private bool initialized;

    public static IAPInit singleton = null;

    void Start() {
        //Singleton securing.
        if (singleton != null) {
            // Only this component is removed, not its GameObject.
            Destroy(this);
            return;
        }
        singleton = this;

        InAppPurchases inAppPurchasesDB = GameObject.Find("Data").GetComponent<InAppPurchases>();

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Six passes register cashIAD1–6 and goldIAD1–6, plus keysIAD1–3 on the first three
        // passes: 15 products before the bundles. Each product's Apple id is the row's store
        // reference as written, and its Google Play id is the same text lowercased.
        for (int i = 0; i < 6; i++) {
            //Cash
            var r = inAppPurchasesDB.GetRow("cashIAD" + (i + 1));
            builder.AddProduct("cashIAD" + (i + 1), ProductType.Consumable, new IDs() { { r._StoreReference, AppleAppStore.Name }, { r._StoreReference.ToLower(), GooglePlay.Name } });

            //Gold
            r = inAppPurchasesDB.GetRow("goldIAD" + (i + 1));
            builder.AddProduct("goldIAD" + (i + 1), ProductType.Consumable, new IDs() { { r._StoreReference, AppleAppStore.Name }, { r._StoreReference.ToLower(), GooglePlay.Name } });

            //Key's (bronze, silver, gold)
            if (i < 3) {
                r = inAppPurchasesDB.GetRow("keysIAD" + (i + 1));
                builder.AddProduct("keysIAD" + (i + 1), ProductType.Consumable, new IDs() { { r._StoreReference, AppleAppStore.Name }, { r._StoreReference.ToLower(), GooglePlay.Name } });
            }
        }

        //Starter pack & cash bundle
        var pack = inAppPurchasesDB.GetRow("starterPackGold");
        // The row key and the product id differ for some bundles: row "starterPackGold" becomes
        // product "starterPack", and the same holds for the mega and kickoff bundles below.
        builder.AddProduct("starterPack", ProductType.Consumable, new IDs() { { pack._StoreReference, AppleAppStore.Name }, { pack._StoreReference.ToLower(), GooglePlay.Name } });

        var bundle = inAppPurchasesDB.GetRow("megaBundleCash");
        builder.AddProduct("megaBundle", ProductType.Consumable, new IDs() { { bundle._StoreReference, AppleAppStore.Name }, { bundle._StoreReference.ToLower(), GooglePlay.Name } });

        //Digger pack
        var digger = inAppPurchasesDB.GetRow("goldDigger");
        builder.AddProduct("goldDigger", ProductType.Consumable, new IDs() { { digger._StoreReference, AppleAppStore.Name }, { digger._StoreReference.ToLower(), GooglePlay.Name } });

        //Money's talking pack
        var moneysTalking = inAppPurchasesDB.GetRow("moneyTalks");
        builder.AddProduct("moneyTalks", ProductType.Consumable, new IDs() { { moneysTalking._StoreReference, AppleAppStore.Name }, { moneysTalking._StoreReference.ToLower(), GooglePlay.Name } });

        //Kickoff pack
        var kickoff = inAppPurchasesDB.GetRow("kickoffBundleGold");
        builder.AddProduct("kickoffBundle", ProductType.Consumable, new IDs() { { kickoff._StoreReference, AppleAppStore.Name }, { kickoff._StoreReference.ToLower(), GooglePlay.Name } });

        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        Debug.Log("IAP Init success!");

        this.controller = controller;
        this.extensions = extensions;
        initialized = true;
    }

    public void OnInitializeFailed(InitializationFailureReason error) {
        // Only logs; initialized stays false, so later Purchase calls return without invoking
        // their callback.
        Debug.LogError("IAP Init failed!");
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
        Debug.Log("Purchase of product " + e.purchasedProduct.definition.id + " succeeded");

        // Reports to whichever callback the latest Purchase call stored.
        callback(e.purchasedProduct.definition.id, true);

        //Analytics tracking.
        GameAnalyticsSDK.GameAnalytics.NewBusinessEvent(e.purchasedProduct.metadata.isoCurrencyCode, 1, "IAP", e.purchasedProduct.definition.id, "shop");

        // Complete tells Unity Purchasing the consumable has been granted and the transaction can
        // be closed.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p) {
        Debug.LogWarning("Purchase of product " + i.definition.id + " failed: " + p.ToString());

        callback(i.definition.id, false);
    }

    public Product GetProduct(string id) {
        // Returns null before initialization, which callers such as the store popup treat as an
        // unavailable product.
        if (initialized == false || controller.products == null)
            return null;

        return controller.products.WithID(id);
    }

    /// <summary>
    /// Returns silently when not initialized. An unknown or unavailable product instead reports
    /// failure at once through the given callback, without replacing the stored one.
    /// </summary>
    public void Purchase(string id, PurchaseCallback callback) {
        if (!initialized)
            return;

        var p = GetProduct(id);
        if (p != null && p.availableToPurchase) {         
            this.callback = callback;

            controller.InitiatePurchase(p);
        } else {
            callback(id, false);
        }
    }
}

using System;
using UnityEngine;
using UnityEngine.Purchasing;
using DG.Tweening;
using Teltavex.WorkSpacer;


/// <summary>
/// Store handles are static, so they survive this component being destroyed and recreated.
/// </summary>
public class IAPController : WorkSpacerWorker , IStoreListener {
    // Product identifiers for all products capable of being purchased:
    // "convenience" general identifiers for use with Purchasing, and their store-specific identifier
    // counterparts for use with and outside of Unity Purchasing. Define store-specific identifiers
    // also on each platform's publisher dashboard (iTunes connect, Google Play Developer Console, etc.)
    
    // General product identifiers for the consumable and non-consumable products.
    // Use these handles in the code to reference which product to purchase. Also use these values
    // when defining the Product Identifiers on the store.
    public static string kProductIDCoinsSmall = "com.teltavex.hellmet.coinssmall";
    public static string kProductIDCoinsMedium = "com.teltavex.hellmet.coinsmedium";
    public static string kProductIDCoinsLarge = "com.teltavex.hellmet.coinslarge";
    public static string kProductIDUnlockAll = "com.teltavex.hellmet.unlockall";

	public static int kShieldPrice = 1;
	public static int kRetryPrice = 3;

    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.


	void Awake() {
		// When registration is refused, an IAPController on this object is removed.
		if( ! Grid.Instance.RegisterIAPController(this) ) {
			IAPController existingInstance = gameObject.GetComponent<IAPController>();
			if(existingInstance) {
				Destroy(existingInstance);
			}
		} else {
			DontDestroyOnLoad(this);
		}
	}

	public override void StartWorking() {
        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null) {
            // InitializePurchasing also checks the extension provider, so a half-set state re-runs
            // initialization.
            InitializePurchasing(); 
        }
	}

    public void InitializePurchasing() {
        // If we have already connected to Purchasing ...
        if (IsInitialized()) {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier.
        builder.AddProduct(kProductIDCoinsSmall, ProductType.Consumable);
        builder.AddProduct(kProductIDCoinsMedium, ProductType.Consumable);
        builder.AddProduct(kProductIDCoinsLarge, ProductType.Consumable);
        // Continue adding the non-consumable product.
        builder.AddProduct(kProductIDUnlockAll, ProductType.NonConsumable);

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }


    private bool IsInitialized() {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }


    /// <summary>
    /// Buys only the small coin pack.
    /// </summary>
    public void BuyConsumable() {
        // Buy the consumable product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        BuyProductID(kProductIDCoinsSmall);
    }

    public void BuyNonConsumable() {
        // Buy the non-consumable product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        BuyProductID(kProductIDUnlockAll);
    }

    public void BuyProductID(string productId) {
        // If Purchasing has been initialized ...
        if (IsInitialized()) {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase) {
                // The product is captured, and the purchase starts one second later. Any failure
                // below is reported to the shop UI immediately.
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                // asynchronously.
				DOVirtual.DelayedCall(1f, () => {
					m_StoreController.InitiatePurchase(product);
				});
				
            } 
            // Otherwise ...
            else {
                // ... report the product look-up failure situation  .
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                Grid.Instance.GameUIController.UpdateShopViewUI(false);
            }
        }
        // Otherwise ...
        else {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
            // retrying initiailization.
            Debug.Log("BuyProductID FAIL. Not initialized.");
            Grid.Instance.GameUIController.UpdateShopViewUI(false);
        }
    }


    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases() {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized()) {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            // Returns without touching the shop UI.
            return;
        }
		
        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer || 
            Application.platform == RuntimePlatform.OSXPlayer) {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) => {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        } 
        // Otherwise ...
        else {
            // We are not running on an Apple device. No work is necessary to restore purchases.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }


    //  
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

		// Both the success and failure callbacks finish the work, so the worker sequence continues
		// even without a store.
		WorkFinishedCallback();
    }


    public void OnInitializeFailed(InitializationFailureReason error) {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
		WorkFinishedCallback();
    }


    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
        // A consumable product has been purchased by this user.
        if (String.Equals(args.purchasedProduct.definition.id, kProductIDCoinsSmall, StringComparison.Ordinal)) {
            if (Debug.isDebugBuild) {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            }

			// Small, medium and large packs grant 50, 120 and 200 coins. Currency is granted
			// before returning Complete, because the store does not redeliver a purchase marked
			// Complete.
			Grid.Instance.PlayerPrefsHelper.TotalCurrency = Grid.Instance.PlayerPrefsHelper.TotalCurrency + 50;
            Grid.Instance.GameUIController.UpdateShopViewUI(true);
			Grid.Instance.AnalyticsController.IAPProcessedWithResult("Coin Small");
        } else if(String.Equals(args.purchasedProduct.definition.id, kProductIDCoinsMedium, StringComparison.Ordinal)) {
			if (Debug.isDebugBuild) {
				Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			}

			Grid.Instance.PlayerPrefsHelper.TotalCurrency = Grid.Instance.PlayerPrefsHelper.TotalCurrency + 120;
			Grid.Instance.GameUIController.UpdateShopViewUI(true);
			Grid.Instance.AnalyticsController.IAPProcessedWithResult("Coin Medium");
		} else if(String.Equals(args.purchasedProduct.definition.id, kProductIDCoinsLarge, StringComparison.Ordinal)) {
			if (Debug.isDebugBuild) {
				Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
			}
			
			Grid.Instance.PlayerPrefsHelper.TotalCurrency = Grid.Instance.PlayerPrefsHelper.TotalCurrency + 200;
			Grid.Instance.GameUIController.UpdateShopViewUI(true);
			Grid.Instance.AnalyticsController.IAPProcessedWithResult("Coin Large");
		}
        
        // Or ... a non-consumable product has been purchased by this user.
        else if (String.Equals(args.purchasedProduct.definition.id, kProductIDUnlockAll, StringComparison.Ordinal)) {
            if (Debug.isDebugBuild) {
                Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            }
			
			// Unlock All only sets the PurchasedRemoveAds flag here.
			Grid.Instance.PlayerPrefsHelper.PurchasedRemoveAds = true;
            Grid.Instance.GameUIController.UpdateShopViewUI(true);
			Grid.Instance.AnalyticsController.IAPProcessedWithResult("Unlock All");
        }

        // Or ... an unknown product has been purchased by this user.
        else {
            // Unrecognized products are still reported as Complete below, so they are not
            // redelivered.
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
			Grid.Instance.GameUIController.UpdateShopViewUI(false);
			Grid.Instance.AnalyticsController.IAPProcessedWithResult("Failed Purchase");
        }

        //  Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Is useful when saving purchased products to the cloud, 
        // and when that save is delayed.
        return PurchaseProcessingResult.Complete;
    }


    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
		Grid.Instance.GameUIController.UpdateShopViewUI(false); 
		Grid.Instance.AnalyticsController.IAPProcessedWithResult("On Purchase Failed");
    }
}

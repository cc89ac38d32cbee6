/*
 * Wraps Unity Purchasing in one persistent component. A load-time hook creates the "Purchaser"
 * object. Initialize registers each cached iap_to_diamond shop entry that has a store product id
 * as a consumable, and maps that id to its shop id. When the store answers, localized prices are
 * copied into that map and IAPInitialized reports the outcome. A purchase from BuyProduct, or one
 * reported as a duplicate transaction, sends its receipt to the game server, and the store
 * transaction stays pending until the server's success callback confirms it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAP : MonoBehaviour, IStoreListener {

    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    private static IAP _instance;
    public static IAP Instance { get { return _instance; } }

    public event Action<bool> IAPInitialized;
    public bool IsFailedToInitialized { get; private set; }
    public bool IsInitializing { get; private set; }

    /// <summary>
    /// Keyed by store product id; values get the shop id during setup and price and currency in
    /// OnInitialized. Dictionary.Add throws on an existing key, so each iap_product_id must appear
    /// only once per setup.
    /// </summary>
    public IDictionary<string, IAP_Product> iap_product_list = new Dictionary<string, IAP_Product>();

    private static string iap_to_diamond = "iap_to_diamond";

    public class IAP_Product
    {
        private string shop_id;
        private string price;
        private string currency;

        public string ShopID { get { return shop_id; } set { shop_id = value; } }

        public string Price { get { return price; } set { price = value; } }

        public string Currency { get { return currency; } set { currency = value; } }
    }

#region init
    /// <summary>
    /// Runs once when the game loads; DontDestroyOnLoad keeps the single instance alive across
    /// scene changes, and the null check stops a second one being made.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
	static void Init()
	{
		if (_instance == null)
		{
            var go = new GameObject("Purchaser");
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<IAP>();
        }
	}

	public void Initialize () {
        // Re-entry guard; the flag is cleared only by OnInitialized or OnInitializeFailed.
        if (IsInitializing) {
			return;
		}

		IsInitializing = true;

		// If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();
        }
	}

    private void InitializePurchasing()
    {
        // Only say we are initialized if both the Purchasing references are set.
        if (IsInitialized())
        {
            return;
        }

        // Create a builder, first passing in a suite of tethered billing modules
        var builder = ConfigurationBuilder.Instance(
            StandardPurchasingModule.Instance());

        // Entries with another strategy or an empty product id are skipped; for example, three
        // diamond entries where one lacks an id register two products.
        if(Local.Cache.shop != null) {
            for (int i = 0; i < Local.Cache.shop.Length; i++)
            {
                if(Local.Cache.shop[i].strategy == iap_to_diamond) {
                    if(string.IsNullOrEmpty(Local.Cache.shop[i].iap_product_id)) { continue; }

                    builder.AddProduct(Local.Cache.shop[i].iap_product_id, ProductType.Consumable);
                    
                    IAP_Product p = new IAP_Product();
                    p.ShopID = Local.Cache.shop[i].id;
                    iap_product_list.Add(Local.Cache.shop[i].iap_product_id, p);
                }
            }
        }

        // Asynchronous; the result arrives later through OnInitialized or OnInitializeFailed on
        // this listener.
        UnityPurchasing.Initialize (this, builder);
    }

    public bool IsInitialized()
    {
        return (m_StoreController != null && m_StoreExtensionProvider != null);
    }

#endregion

	/// <summary>
	/// Silently does nothing if the store is not ready or the product cannot be sold, and then no
	/// loading screen is shown. The loading screen shown before purchase is hidden later by the
	/// purchase callbacks.
	/// </summary>
	public void BuyProduct(MenuSceneUI_ShopTab.ProductInfo productInfo) {
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = m_StoreController.products.WithID(productInfo.iap_product_id);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                LoadingUI.LocalizedShow("menuscene_clubs_buying");
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                // asynchronously.
                m_StoreController.InitiatePurchase(product);
            }
        }
    }

    #region IStoreListener
    public void OnInitialized (IStoreController controller, IExtensionProvider extensions) {
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

        // The indexer needs every store product to be in iap_product_list; this holds because the
        // builder's products came from the same loop that filled it.
        foreach (Product p in controller.products.all)
        {
            if (p.availableToPurchase)
            {
            	iap_product_list[p.definition.id].Price = p.metadata.localizedPrice.ToString();
            	iap_product_list[p.definition.id].Currency = p.metadata.isoCurrencyCode;
            }
        }
        
		IsInitializing = false;
		IsFailedToInitialized = false;

		// Passes IsInitialized(), which is true only when both the controller and extension
		// references are set.
		if(IAPInitialized != null) {
			IAPInitialized(IsInitialized());
		}
	}

	public void OnInitializeFailed (InitializationFailureReason error) {

		switch(error){
		case InitializationFailureReason.AppNotKnown:
			Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
			break;
		case InitializationFailureReason.PurchasingUnavailable:
			// Ask the user if billing is disabled in device settings.
			Debug.Log("Billing disabled!");
			break;
		case InitializationFailureReason.NoProductsAvailable:
			// Developer configuration error; check product metadata.
			Debug.Log("No products available for purchase!");
			break;
		}

		IsInitializing = false;
		IsFailedToInitialized = true;
		if(IAPInitialized != null) {
			IAPInitialized(false);
		}
	}


	/// <summary>
	/// Returning Pending keeps the transaction open, so the store can deliver it again until
	/// ConfirmPendingPurchase is called after the server credits it.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs args) {
		
		iapLog("== ProcessPurchase == :\n" + args.purchasedProduct.definition.id);

		Product product = args.purchasedProduct;
		
		purchaseProductsThroughBlackWidow(product, args.purchasedProduct.receipt);
		// Confirmed once the server has credited the purchase
		return PurchaseProcessingResult.Pending;
	}


	public void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason) {		
		iapLog (string.Format("== OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));


		//  IAP Receipt: DuplicateTransaction || Already owned (NonConsumable purchase)
		if(failureReason == PurchaseFailureReason.DuplicateTransaction) {

			iapLog("== IAP Receipt == :\n" + product.receipt);

			// DuplicateTransaction에서도 인게임에 반영되도록 ...	
			purchaseProductsThroughBlackWidow(product, product.receipt);
		} 
		else if(failureReason == PurchaseFailureReason.PaymentDeclined) {
			LoadingUI.Hide();            

			AppDialog.Ok(string.Format("Purchase Failed: {0}", failureReason));
        }
        else {
			LoadingUI.Hide();
		}
	}
    /// <summary>
    /// Resolves the shop id from the store product id and posts the receipt. On error it only hides
    /// the loading screen and logs, leaving the purchase pending. On success it stores the
    /// response, tells the user, and then confirms the purchase with the store.
    /// </summary>
    private void purchaseProductsThroughBlackWidow(Product p, string iapReceipt)
    {
		API999K.IapShopRequest req = new API999K.IapShopRequest() {
				shop_id = iap_product_list[p.definition.id].ShopID,
				iap_receipt = iapReceipt
			};

		API999K.Shop(req, MenuSceneUI_ShopTab.ProductInfo.Strategy.iap_to_diamond.ToString(), Local.Cache.user.access_token,
        error => {
		LoadingUI.Hide();
		
			iapLog("purchaseProductsThroughBlackWidow ERR:\n" + error);
            Debug.Log(error);

			return;
		},
        response => {
        	Local.Store(response);

			LoadingUI.Hide();
			
            AppDialog.Ok(LocalizationService.Get("shop_buysuccess", "Buying Success!"));

            Debug.Log(response);

			m_StoreController.ConfirmPendingPurchase(p);
			return;

        });
    }

    #endregion

	private void iapLog(string s)
	{
		// Turns logging on only for this message and then always turns it off, whatever its state
		// was before.
		Debug.unityLogger.logEnabled = true;

		Debug.Log(s);

		Debug.unityLogger.logEnabled = false;
	}
}

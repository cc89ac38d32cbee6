/*
 * Builds and switches the two product lists of the shop tab: an items list of goods bought with
 * diamonds and a diamonds list of store packages. Both lists are rebuilt from cached shop data on
 * Awake, on every Products change reported by Local, and after the store finishes initializing,
 * since store prices are only filled in once it is ready. ShowProducts picks the visible list and
 * shows a loading panel while the store is not ready. A clicked item opens a buy dialog, the VIP
 * dialog or a store purchase, and the dialogs report back through ProductBuy_Callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuSceneUI_ShopTab : MonoBehaviour, MenuSceneUI.ISubUI
{
    private const bool HIDE_VIP_ITEMS = true;
    private const ProductInfo.Strategy DEFAULT_VIEW = ProductInfo.Strategy.iap_to_diamond;

    /// <summary>
    /// Couples one raw shop product with its parsed strategy and, for store packages, the store's
    /// price and currency. The derived properties read rawProduct, so it must be set before they
    /// are used; strategies without a case, such as diamond_to_club_chip, give 0 or null.
    /// </summary>
    public class ProductInfo
    {
        public enum Strategy
        {
            None,
            iap_to_diamond,
            diamond_to_gold,
            diamond_to_vip,
            diamond_to_club_chip
        }

        public string id;
        public Strategy strategy;
        public string name;

        public string iap_product_id;
        public string iap_price;
        public string iap_currency;

        public Local.State.Product rawProduct;
        /// <summary>
        /// Orders the list by the amount received, or for VIP by its diamond cost, e.g. packages
        /// offering 100 and 500 diamonds sort as 100 then 500.
        /// </summary>
        public int SortValue
        {
            get
            {
                switch (strategy)
                {
                    case Strategy.iap_to_diamond: return rawProduct.offer.diamond;
                    case Strategy.diamond_to_gold: return rawProduct.offer.gold;
                    case Strategy.diamond_to_vip: return rawProduct.demand.diamond;
                    default: return 0;
                }
            }
        }
        /// <summary>
        /// Store packages use a sprite named after their store product ID under UI_Images; the
        /// other two strategies use fixed sprites.
        /// </summary>
        public string SpriteName
        {
            get
            {
                switch (strategy)
                {
                    case Strategy.iap_to_diamond: return "UI_Images/" + iap_product_id;
                    case Strategy.diamond_to_gold: return "UI_Images/icon_gold";
                    case Strategy.diamond_to_vip: return "UI_Images/rank_platinum";
                    default: return null;
                }
            }
        }
        public Sprite Sprite
        {
            get
            {
                return Resources.Load<Sprite>(SpriteName);
            }
        }
        /// <summary>
        /// A USD price gets a dollar sign, e.g. price 0.99 gives $0.99, while other currencies
        /// follow the number, e.g. 4.99 EUR; before the store is ready both fields are null and the
        /// result is a single space.
        /// </summary>
        public string InputLabel
        {
            get
            {
                switch (strategy)
                {
                    case Strategy.iap_to_diamond:
                        {
                            if (iap_currency != null && iap_currency.Equals("USD"))
                                return $"${iap_price}";
                            else
                                return $"{iap_price} {iap_currency}";
                        }
                    case Strategy.diamond_to_vip: return rawProduct.demand.diamond.ToString();
                    case Strategy.diamond_to_gold: return rawProduct.demand.diamond.ToString();
                    default: return null;
                }
            }
        }
        /// <summary>
        /// Formats with n0, so under an en-US culture an offer of 12000 gold reads +12,000.
        /// </summary>
        public string OutputLabel
        {
            get
            {
                switch (strategy)
                {
                    case Strategy.iap_to_diamond: return ('+' + $"{rawProduct.offer.diamond:n0}");
                    case Strategy.diamond_to_vip: return "VIP";
                    case Strategy.diamond_to_gold: return ('+' + $"{rawProduct.offer.gold:n0}");
                    default: return null;
                }
            }
        }
    }

    public MenuScene menuScene;
    public GameObject itemsScrollView;
    public GameObject diamondsScrollView;
    public RectTransform itemsScrollView_Content;
    public RectTransform diamondsScrollView_Content;
    public ButtonHighlight itemsButtonHighlight;
    public ButtonHighlight diamondsButtonHighlight;

    public GameObject IAP_LoadingPanel;

    public MenuSceneUI_ProductBuyDialog productBuyDialog;
    public MenuSceneUI_VIPPrivilegeDialog vipPrivilegeDialog;

    public MenuSceneUI_ShopProduct shopProduct_prefab;

    /// <summary>
    /// Remembered so the store-initialized handler can redisplay the view the user last chose.
    /// </summary>
    private ProductInfo.Strategy currentView = ProductInfo.Strategy.iap_to_diamond;

    /// <summary>
    /// Selects the diamonds view first, which shows the loading panel or restarts store
    /// initialization, then builds both lists from whatever shop data is cached and subscribes to
    /// later changes.
    /// </summary>
    private void Awake()
    {
        ShowProducts(ProductInfo.Strategy.iap_to_diamond);

        IAP.Instance.IAPInitialized += IAP_Instance_IAPInitialized;

        if (Local.Cache != null)
        {
            CreateProductItems(Local.Cache.shop);
        }

        Local.OnChange += Local_OnChange;
    }

    private void OnDestroy()
    {
        Local.OnChange -= Local_OnChange;
        IAP.Instance.IAPInitialized -= IAP_Instance_IAPInitialized;
    }

    private void Local_OnChange(Local.Change change)
    {
        if (change.Scope == Local.Change.ChangeScope.Products)
        {
            CreateProductItems(change.products);
        }
    }

    /// <summary>
    /// IAP.Instance에게 IAPInitialized 이벤트를 구독했을 때 이벤트를 처리하는 핸들러 입니다.
    /// </summary>
    private void IAP_Instance_IAPInitialized(bool isInitialized)
    {
        // On success the view is shown again and the lists are rebuilt, because prices are only
        // copied from the store while it reports initialized. On failure the loading panel and the
        // diamonds list are hidden, while the items list keeps its state.
        if (isInitialized)
        {
            ShowProducts(currentView);

            if (Local.Cache != null)
            {
                CreateProductItems(Local.Cache.shop);
            }
        }
        else
        {
            IAP_LoadingPanel.SetActive(false);
            diamondsScrollView.SetActive(false);
        }
    }

    /// <summary>
    /// The items list asks for VIP and gold products and the diamonds list for store packages; each
    /// call clears its own content root first.
    /// </summary>
    private void CreateProductItems(Local.State.Product[] products)
    {
        CreateProductItems(products,
            itemsScrollView_Content,
            ProductInfo.Strategy.diamond_to_vip,
            ProductInfo.Strategy.diamond_to_gold);

        CreateProductItems(products,
            diamondsScrollView_Content,
            ProductInfo.Strategy.iap_to_diamond);

        return;
    }

    public void Invalidate()
    {
    }

    /// <summary>
    /// Gold purchases open the buy dialog and VIP purchases the privilege dialog, both wired to
    /// ProductBuy_Callback, while store packages go straight to the store; other strategies are
    /// ignored.
    /// </summary>
    void ProductItemClicked_Callback(ProductInfo productInfo)
    {
        if(productInfo.strategy == ProductInfo.Strategy.diamond_to_gold)
        {
            productBuyDialog.Setup(productInfo, ProductBuy_Callback);
            productBuyDialog.gameObject.SetActive(true);
        }
        else if(productInfo.strategy == ProductInfo.Strategy.diamond_to_vip)
        {
            vipPrivilegeDialog.Setup(productInfo, ProductBuy_Callback);
            vipPrivilegeDialog.gameObject.SetActive(true);
        }
        else if(productInfo.strategy == ProductInfo.Strategy.iap_to_diamond)
        {
            IAP.Instance.BuyProduct(productInfo);
        }
    }

    /// <summary>
    /// Implemented by the buy dialogs so that ProductBuy_Callback can read the chosen product and
    /// close the dialog after the order succeeds.
    /// </summary>
    public interface IBuyDialog
    {
        ProductInfo ChosenProduct { get; }
        void Close();
    }

    public delegate void ProductBuyDelegate(IBuyDialog buyDialog);

    /// <summary>
    /// The dialog closes only on a successful response; a failed request leaves it open.
    /// </summary>
    void ProductBuy_Callback(IBuyDialog buyDialog)
    {
        menuScene.Shop(buyDialog.ChosenProduct,
            (API999K.ShopResponse success) => 
            {
                buyDialog.Close();
            },
            (RESTHub.RESTError fail) =>
            {
            }
        );
    }


    /// <summary>
    /// Rebuilds one list: removes old entries, keeps only shop products whose strategy is among
    /// those requested, sorts them by SortValue and instantiates one prefab per product. A null
    /// shop or strategy array still clears the list.
    /// </summary>
    void CreateProductItems(Local.State.Product[] shop, RectTransform contentRoot, params ProductInfo.Strategy[] strategies)
    {
        // Clear item objects.
        for (int a = 0; a < contentRoot.childCount; a++)
        {
            // Destroy is deferred to the end of the frame, so childCount stays the same during the
            // loop and every old child is reached; the old entries remain beside the new ones
            // until then.
            Destroy(contentRoot.GetChild(a).gameObject);
        }

        if (shop == null || strategies == null)
            return;

        List<ProductInfo> products = new List<ProductInfo>();
        for (int a = 0; a < strategies.Length; a++)
        {
            for (int b = 0; b < shop.Length; b++)
            {
                ProductInfo.Strategy strategy = ProductInfo.Strategy.None;

                try
                {
                    // Enum.Parse matches the strategy name case-sensitively and also accepts
                    // numeric strings; an unknown name or a null string throws, is logged, and
                    // leaves None, so the product is skipped.
                    strategy = (ProductInfo.Strategy)Enum.Parse(typeof(ProductInfo.Strategy), shop[b].strategy);
                }
                catch
                {
                    Debug.LogWarning("unknown product strategy : " + shop[b].strategy);
                }

                if (strategy == ProductInfo.Strategy.None)
                    continue;

                if (strategy != strategies[a])
                    continue;

                // Tentatively hide the VIP item.
                if (strategy == ProductInfo.Strategy.diamond_to_vip)
                    continue;

                ProductInfo productInfo = new ProductInfo();
                productInfo.name = shop[b].name;
                productInfo.id = shop[b].id;
                productInfo.strategy = strategy;
                productInfo.rawProduct = shop[b];

                if (strategy == ProductInfo.Strategy.iap_to_diamond)
                {
                    productInfo.iap_product_id = shop[b].iap_product_id;

                    // Prices are copied only when the store is initialized, which is why the lists
                    // are rebuilt once it becomes ready.
                    if (IAP.Instance.IsInitialized())
                    {
                        productInfo.iap_price = IAP.Instance.iap_product_list[productInfo.iap_product_id].Price;
                        productInfo.iap_currency = IAP.Instance.iap_product_list[productInfo.iap_product_id].Currency;
                    }
                }

                products.Add(productInfo);
            }
        }
        // The whole list is sorted at once, so products of different strategies interleave by
        // SortValue alone, smallest first.
        products.Sort((ProductInfo a, ProductInfo b) =>
        {
            return a.SortValue.CompareTo(b.SortValue);
        });

        foreach (ProductInfo productInfo in products)
        {
            // Passing false keeps the prefab's local layout values under the content root instead
            // of its world position.
            MenuSceneUI_ShopProduct productItem = Instantiate(shopProduct_prefab, contentRoot.transform,false);
            productItem.Setup(productInfo, ProductItemClicked_Callback);
        }
    }

    /// <summary>
    /// Shop UI에서 호출해주어야 하며, 원하는 타입의 상품 목록을 보여줍니다.
    /// </summary>
    /// <param name="productType">상품의 Strategy를 적어넣어 주세요.(예. ProductInfo.Strategy.iap_to_diamond) </param>
    public void ShowProducts(ProductInfo.Strategy productType)
    {
        // 플레이스토어 로그인이 풀려 IAP 설치에 실패했다면 상점을 누를 때마다 IAP 설치를 다시 시도합니다.
        if (IAP.Instance.IsFailedToInitialized && !IAP.Instance.IsInitializing)
        {
            // After a failed init with no attempt running, this restarts init. The diamond view
            // then returns without switching view or recording currentView, so on success the
            // handler shows the previously remembered view; the items view needs no store.
            IAP.Instance.Initialize();
            if (productType == ProductInfo.Strategy.iap_to_diamond)
                return;
        }

        // Gold and VIP requests both open the items view, which holds both kinds of diamond-priced
        // item.
        if (productType == ProductInfo.Strategy.diamond_to_gold || productType == ProductInfo.Strategy.diamond_to_vip)
        {
            IAP_LoadingPanel.SetActive(false);
            itemsScrollView.SetActive(true);
            diamondsScrollView.SetActive(false);
            itemsButtonHighlight.IsOn = true;
        }

        else if (productType == ProductInfo.Strategy.iap_to_diamond)
        {
            // IAP가 설치된 모습을 보여줍니다.
            if (IAP.Instance.IsInitialized() && !IAP.Instance.IsFailedToInitialized)
            {
                IAP_LoadingPanel.SetActive(false);
                itemsScrollView.SetActive(false);
                diamondsScrollView.SetActive(true);
                diamondsButtonHighlight.IsOn = true;
            }

            // IAP가 설치되지 않았다면 Loading 상태입니다.
            else
            {
                IAP_LoadingPanel.SetActive(true);
                itemsScrollView.SetActive(false);
                diamondsScrollView.SetActive(false);
            }
        }

        // Recorded even when only the loading panel is shown; a value without a branch, such as
        // None, changes no panel but is still recorded.
        currentView = productType;
    }

    #region BottomTab button events
    public void ButtonClicked_Items()
    {
        ShowProducts(ProductInfo.Strategy.diamond_to_gold);
    }

    public void ButtonClicked_Diamonds()
    {
        ShowProducts(ProductInfo.Strategy.iap_to_diamond);
    }
    #endregion
}

/*
 * Fills a purchase dialog for one shop product and reports the buy click back to the shop tab.
 * Setup must run before the buy button, because it stores both the product and the callback that
 * ButtonClicked_Buy invokes.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSceneUI_ProductBuyDialog: MonoBehaviour, MenuSceneUI.IDialog, MenuSceneUI_ShopTab.IBuyDialog {
    // ...PUBLIC MEMBER

    public Image product_Image;
    public Text productName_Text;
    public Text productPrice_Text;
    public Text productLabel_Text;

    public MenuSceneUI_ShopTab.ProductInfo ChosenProduct { get; private set; }

    // ...PUBLIC MEMBER (IDialog)

    public void Close() { gameObject.SetActive(false); }

    public void Setup( MenuSceneUI_ShopTab.ProductInfo productInfo, MenuSceneUI_ShopTab.ProductBuyDelegate buyCallback ) {

        // Record chosen product and callback
        ChosenProduct = productInfo;
        callback = buyCallback;

        // Setup UI by product type
        if( productInfo.strategy == MenuSceneUI_ShopTab.ProductInfo.Strategy.diamond_to_gold ) {
            product_Image.sprite = productInfo.Sprite;
            // The price is the diamond demand and the label is the gold offered, both shown as
            // plain numbers.
            productPrice_Text.text = productInfo.rawProduct.demand.diamond.ToString();
            productLabel_Text.text = productInfo.rawProduct.offer.gold.ToString();
            productName_Text.text = "GOLD";
        }
        else {
            // For any other strategy the fields stay as they were and the dialog hides, though
            // ChosenProduct and the callback are already set.
            Close();
        }
    }

    // ...PUBLIC MEMBER

    public void ButtonClicked_Buy() {
        callback( this );
    }

    // ...PRIVATE MEMBER

    private MenuSceneUI_ShopTab.ProductBuyDelegate callback;
}

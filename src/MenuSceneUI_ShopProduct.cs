/*
 * A single shop list entry: Setup fills it from a product description and stores a click callback,
 * and OnClicked hands that same description back to the callback. Guest accounts see a
 * confirmation dialog first.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSceneUI_ShopProduct : MonoBehaviour
{
    public DynamicLayout dynamicLayout;
    public Text label_Text;
    public Text price_Text;
    public Image product_Image;

    private MenuSceneUI_ShopTab.ProductInfo productInfo;
    private ProductItemClicked callback;

    public delegate void ProductItemClicked(MenuSceneUI_ShopTab.ProductInfo productInfo);

    public void Setup(MenuSceneUI_ShopTab.ProductInfo productInfo, ProductItemClicked callback)
    {
        this.productInfo = productInfo;
        this.callback = callback;

        product_Image.sprite = productInfo.Sprite;
        product_Image.preserveAspect = true;

        // The price text shows what is paid and the label what is received, e.g. a diamond package
        // shows its store price beside its +amount of diamonds.
        price_Text.text = productInfo.InputLabel;
        label_Text.text = productInfo.OutputLabel;

        // Store packages and diamond-priced items use different layout presets; other strategies
        // leave the layout as it is.
        if (productInfo.strategy == MenuSceneUI_ShopTab.ProductInfo.Strategy.iap_to_diamond)
        {
            dynamicLayout.Apply("fiatprice");
        }
        else if (productInfo.strategy == MenuSceneUI_ShopTab.ProductInfo.Strategy.diamond_to_vip ||
                 productInfo.strategy == MenuSceneUI_ShopTab.ProductInfo.Strategy.diamond_to_gold)
        {
            dynamicLayout.Apply("diamondprice");
        }
    }

    public void OnClicked()
    {
        // A display name containing Guest_ triggers the warning; the purchase continues only when
        // the dialog reports Ok, and the early return keeps the callback from running twice.
        if (Local.Cache.user.display_name.Contains("Guest_"))
        {
            string body = LocalizationService.Get("menu_scene_shop_buy_guest", "Warning : Guest account is not reccomended to purchase any in-app purchase. You should login with registered account. Are you sure to purchase?");
            string OK_label = LocalizationService.Get("accountsscene_ok", "Ok");
            AppDialog.OneButton(body, OK_label, AppDialog.Result.Ok, (AppDialog appDialog) =>
            {
                if (appDialog.DialogResult == AppDialog.Result.Ok)
                {
                    callback.Invoke(productInfo);
                }
            });
            return;
        }

        callback.Invoke(productInfo);
    }
}

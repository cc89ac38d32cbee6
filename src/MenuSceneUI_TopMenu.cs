/*
 * Shows the cached diamond and gold balances, and turns its currency buttons into shortcuts that
 * jump instantly to the shop tab and pick a product view there.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSceneUI_TopMenu : MonoBehaviour, MenuSceneUI.ISubUI
{
    public MenuSceneUI menuSceneUI;
    public MenuSceneUI_TabLayout tabLayout;
    public MenuSceneUI_ShopTab shopTab;

    public Text diamond_Text;
    public Text gold_Text;

    public void Invalidate()
    {
        // Needs Local.Cache.user to be set; amounts use n0 grouping, e.g. 1500 shows as 1,500
        // under an en-US culture.
        diamond_Text.text = $"{Local.Cache.user.diamond:n0}";
        gold_Text.text = $"{Local.Cache.user.gold:n0}";
    }

    public void ButtonClicked_VIP()
    {
        tabLayout.MoveToShop(true);
        // VIP opens the items view, the same one the gold button opens.
        shopTab.ShowProducts(MenuSceneUI_ShopTab.ProductInfo.Strategy.diamond_to_vip);
    }

    public void ButtonClicked_Diamond()
    {
        tabLayout.MoveToShop(true);
        shopTab.ShowProducts(MenuSceneUI_ShopTab.ProductInfo.Strategy.iap_to_diamond);
    }

    public void ButtonClicked_Gold()
    {
        tabLayout.MoveToShop(true);
        shopTab.ShowProducts(MenuSceneUI_ShopTab.ProductInfo.Strategy.diamond_to_gold);
    }
}

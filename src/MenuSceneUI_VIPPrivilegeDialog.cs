/*
 * Holds the chosen VIP product and its buy callback for a dialog whose only text field is the
 * price, which Setup leaves unchanged. Clicking buy passes the dialog itself back through the
 * stored callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSceneUI_VIPPrivilegeDialog: MonoBehaviour, MenuSceneUI.IDialog, MenuSceneUI_ShopTab.IBuyDialog {
    // ...PUBLIC MEMEBR

    public Text price_Text;

    public MenuSceneUI_ShopTab.ProductInfo ChosenProduct { get; private set; }

    // ...PUBLIC MEMBER (IDialog)

    public void Close() { gameObject.SetActive(false); }


    public void Setup( MenuSceneUI_ShopTab.ProductInfo productInfo, MenuSceneUI_ShopTab.ProductBuyDelegate buyCallback ) {
        ChosenProduct = productInfo;
        callback = buyCallback;
    }

    // ...PUBLIC MEMBER

    public void ButtonClicked_Buy() {
        callback( this );
    }

    // ...PRIVATE MEMBER

    private MenuSceneUI_ShopTab.ProductBuyDelegate callback;
}

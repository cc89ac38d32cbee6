/*
 * Builds the account picker from the cached user's sub-accounts and handles its Back and Sign-out
 * buttons. Each list item is wired to AccountsScene.SelectAccount, so tapping one switches
 * accounts. A display name containing "Guest_" marks a guest user, which selects the "guest"
 * layout and adds a confirmation step before sign-out.
 */
using UnityEngine;
using System;

public class AccountsSceneUI : MonoBehaviour {
    public AccountsScene accountScene;
    public GameObject accountItemContentsRoot;
    public AccountsSceneUI_AccountItem accountItem_Prefab;
    public DynamicLayout dynamicLayout;
    private void Awake() {
        // Clear Content Children
        for( int i = 0; i < accountItemContentsRoot.transform.childCount; i++ ) {
            // Destroy takes effect at the end of the frame, so childCount stays fixed while this
            // loop runs and every existing child is visited.
            Destroy(accountItemContentsRoot.transform.GetChild(i).gameObject);
        }

        // Create Contents
        foreach( var account in Local.Cache.user.accounts ) {
            var instance = Instantiate(accountItem_Prefab, accountItemContentsRoot.transform, false);
            instance.Setup(account, account.display_name, account.id, account.alt_id, this.accountScene.SelectAccount);
        }

        // Dynamic Layout
        if(Local.Cache.user.display_name.Contains("Guest_")) {
            this.dynamicLayout.Apply("guest");
        } else {
            this.dynamicLayout.Apply("nonguest");
        }
    }

    #region UI
    public void ButtonClicked_Back() {
        accountScene.Back();
    }
    public void ButtonClicked_Signout() {
        // Guest User Check
        if(Local.Cache.user.display_name.Contains("Guest_")) {
            string text = LocalizationService.Get("accountsscene_logout_warning", "Warning : Guest account might be deleted upon loging out. Are you sure to logout?");
            AppDialog.OkCancel(text, (dialog) => {
                // Only Ok signs out; any other result leaves the user signed in.
                if(dialog.DialogResult == AppDialog.Result.Ok) accountScene.Signout();
            });
        } else {
            accountScene.Signout();
        }
    }
    #endregion
}

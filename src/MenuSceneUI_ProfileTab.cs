/*
 * Fills the profile tab with the cached user's avatar, display name and ID, and sends the accounts
 * button to the menu scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSceneUI_ProfileTab : MonoBehaviour, MenuSceneUI.ISubUI
{
    public MenuScene menuScene;
    public AvatarImage profileTab_userImage;
    public Text profileTab_userDisplayName;
    public Text profileTab_userId;

    public MenuSceneUI_ProfileSettingsDialog settingsDialog;
    public MenuSceneUI_ProfileContactDialog contactDialog;
    public MenuSceneUI_ProfileEditDialog profileEditDialog;

    public void Invalidate()
    {
        // With no cache or no user yet the method returns, and the previous texts stay in place.
        if (Local.Cache == null || Local.Cache.user == null)
            return;

        var user = Local.Cache.user;
        profileTab_userImage.LoadAvatar(user);
        profileTab_userDisplayName.text = user.display_name;
        profileTab_userId.text = "ID: " + user.alt_id;
    }

    public void ButtonClicked_Accounts()
    {
        menuScene.GoToAccountsScene();
    }
}

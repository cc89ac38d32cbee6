/*
 * Creates and switches between sub-accounts of the signed-in user through API999K, using the
 * cached user's access token for each request. CreateNewAccount signs up a sub-account and hands
 * its new id to SelectAccount, which logs into it, replaces local state and returns to the Profile
 * tab of the menu. Each request shows the loading overlay and hides it again on success or error.
 */
using UnityEngine;
using System;

using static RESTHub;

public class AccountsScene : MonoBehaviour {
    public void CreateNewAccount(string display_name, Action<object> fail, Action<object> success) {
        // An invalid name returns here, so neither fail nor success is called.
        if(!AccountValidation.ValidateDisplayNameWithAlert(display_name)) return;

        LoadingUI.LocalizedShow("accountsscene_creatingaccount", "Creating Account...");

        API999K.SignupChildRequest request = new API999K.SignupChildRequest();
        request.display_name = display_name;
        API999K.SignupChild(request, Local.Cache.user.access_token, error => {
            LoadingUI.Hide();
            AccountAPIError.HandleError(error);
            fail(error);
        }, response => {
            LoadingUI.Hide();
            SelectAccount(response.me.id);
            success(response);
        });
    }
    public void SelectAccount(string id) {
        API999K.LoginChildRequest request = new API999K.LoginChildRequest();
        request.device_id = SystemInfo.deviceUniqueIdentifier;
        request.fcm_token = FCM.FCM_Token;

        LoadingUI.LocalizedShow("accountsscene_switchingaccount", "Switching Account...");

        API999K.LoginChild(request, id, Local.Cache.user.access_token, error => {
            LoadingUI.Hide();
            AccountAPIError.HandleError(error);
        }, response => {
            LoadingUI.Hide();
            // App.Reset runs before the response is stored and its sessions restored, and Back is
            // only reached from the Sessions.Restore callback.
            App.Reset();
            Local.Store(response);
            Sessions.Restore(response.sessions, (clients) => Back());
        });
    }
    public void Signout() {
        App.LogoutAndRestart();
    }
    public void Back() { SceneSwitcher.Switch<MenuScene>(MenuScene.Tab.Profile); }
}

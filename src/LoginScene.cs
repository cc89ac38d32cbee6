/*
 * Runs the login screen. A player can sign in with a cached access token, email and password, a
 * guest signup or Facebook. Every successful path ends in HandleMeResponse, which caches the
 * server's user data, restores any sessions and then opens the menu on its Play tab. While no
 * cached user exists and the Login_First_Time PlayerPrefs flag is still 0, Start shows a dialog
 * that advises signing up.
 */
using System.Collections.Generic;
using UnityEngine;
using static RESTHub;

using System;
using System.Text;
using System.Security.Cryptography;
using Facebook.Unity;

public class LoginScene : MonoBehaviour
{
    public LoginUI loginUI;
    public Backer backer;
    
	void Start() {

		// check local user
		var lstate = Local.Cache;
		// A cached user means an earlier login succeeded, so its token is checked with the server
		// instead of showing the form.
		if (lstate != null && lstate.user != null) {

            // direct goto menu
            LoginWithAccessToken(lstate.user.access_token);
		}
        else
        {
            // GetInt returns 0 when the key was never written, so this dialog appears on every
            // launch until Login or LoginWithFacebook stores 1.
            if (PlayerPrefs.GetInt("Login_First_Time") == 0)
            {
                AppDialog.Ok(LocalizationService.Get("login_scene_firsttime", "Please signup to ensure your data is safe. You can use your account to play Poker Papa on any mobile device at anytime.", null));
            }
        }
	}

    // Update is called once per frame
    void Update () {

        if (backer.IsBackable)
        {
            App.ShowQuitDialog();
        }
        
    }

    // login with access token
    void LoginWithAccessToken(string access_token)
    {
        LoadingUI.LocalizedShow("loginscene_loggingin", "Logging in...");
        // On failure the form simply stays and no error is shown; on success the response takes
        // the same HandleMeResponse path as a fresh login.
        API999K.Me(
            access_token,
            error: (error) =>
            {
                LoadingUI.Hide();
                App.Reset();
            },
            success: (response) =>
            {
                LoadingUI.Hide();
                App.Reset();
                HandleMeResponse(response);
            });
    }

    /// <summary>
    /// Token, password and Facebook logins all pass their responses here. The response is stored
    /// first because MenuScene.Start restarts the app when Local.Cache has no user. The scene
    /// switch waits for the Sessions.Restore callback; with null or empty sessions it happens at
    /// once.
    /// </summary>
    void HandleMeResponse(API999K.MeResponseBase response)
    {
        // store me response to local cache
        Local.Store(response);
        // restore sessions
        if(response.sessions != null && response.sessions.Length > 0)
        {
            LoadingUI.Show("Restoring sessions...");
            Sessions.Restore(response.sessions, (clients) => {
                LoadingUI.Hide();
                GoToMainMenu();
            });
        }
		else
		{
            GoToMainMenu();
        }
    }

    void GoToMainMenu()
    {
        SceneSwitcher.Switch<MenuScene>(MenuScene.Tab.Play);
    }

    /// <summary>
    /// Email shown pre-filled on the login form; the getter returns null when none is stored.
    /// </summary>
    public string LastUsedEmail
    {
        get { return PlayerPrefs.GetString("LAST_USED_EMAIL", null); }
        set { PlayerPrefs.SetString("LAST_USED_EMAIL", value); }
    }

    /// <summary>
    /// device_id and fcm_token are overwritten here, so callers need not set them. When saveEmail
    /// is false, as for guests, a successful login clears the remembered email to null instead of
    /// replacing it.
    /// </summary>
    public void Login(API999K.LoginRequest loginRequest, bool saveEmail = true)
    {
        LoadingUI.LocalizedShow("loginscene_loggingin", "Logging in...");
        loginRequest.device_id = SystemInfo.deviceUniqueIdentifier;
        loginRequest.fcm_token = FCM.FCM_Token;

        API999K.Login(
            loginRequest,
            error: (RESTError error) =>
            {
                LoadingUI.Hide();
                App.Reset();
                AccountAPIError.HandleError(error);
            },
            success: (API999K.LoginResponse response) =>
            {
                LastUsedEmail = (saveEmail) ? response.me.email : null;

                LoadingUI.Hide();
                App.Reset();

                HandleMeResponse(response);
            });
        // The flag is written as soon as the request is sent, before its outcome is known.
        PlayerPrefs.SetInt("Login_First_Time", 1);
        
    }

    /// <summary>
    /// The SDK is initialized on the first Facebook login. Both branches reach
    /// LoginWithFacebookSDK; the init branch gets there through FacebookSDK_InitCallback.
    /// </summary>
    public void LoginWithFacebook(System.Object obj)
    {
        PlayerPrefs.SetInt("Login_First_Time", 1);

        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(FacebookSDK_InitCallback, FacebookSDK_OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
            LoginWithFacebookSDK();
        }
    }

    /// <summary>
    /// signupRequest.password already holds LoginUI's hash, so the follow-up login sends the same
    /// value a manual login would. The form is switched to login first, so a failed login leaves
    /// the player there. Unlike a login failure, a signup failure does not call App.Reset.
    /// </summary>
    public void Signup(API999K.SignupRequest signupRequest)
    {
        LoadingUI.LocalizedShow("loginscene_signingup", "Signing up...");
        API999K.Signup(
            signupRequest,
            error: (RESTError error) => {
                LoadingUI.Hide();
                AccountAPIError.HandleError(error);
            },
            success: (API999K.SignupResponse signupResponse) => {
                LoadingUI.Hide();
                this.loginUI.State = LoginUI.LoginFormState.login;
                Login(new API999K.LoginRequest()
                {
                    email = signupRequest.email,
                    password = signupRequest.password,
                    device_id = SystemInfo.deviceUniqueIdentifier,
                    fcm_token = FCM.FCM_Token
                });
            }
        );
    }

    public void Guest(API999K.SignupRequest signupRequest)
    {
        LoadingUI.LocalizedShow("loginscene_signingup", "Signing up...");
        // Sends a signup request. The same credentials are then used to log in without saving the
        // email, both on success and on API error code 615. Any other error goes to
        // AccountAPIError.
        API999K.Signup(
            signupRequest,
            error: (RESTError error) => {
                LoadingUI.Hide();
                if (error.apiError && error.apiErrorCode == 615)
                {
                    Login(new API999K.LoginRequest()
                    {
                        email = signupRequest.email,
                        password = signupRequest.password,
                        device_id = SystemInfo.deviceUniqueIdentifier,
                        fcm_token = FCM.FCM_Token
                    }, false);
                }
                else
                {
                    AccountAPIError.HandleError(error);
                }
            },
            success: (API999K.SignupResponse signupResponse) => {
                LoadingUI.Hide();
                Login(new API999K.LoginRequest()
                {
                    email = signupRequest.email,
                    password = signupRequest.password,
                    device_id = SystemInfo.deviceUniqueIdentifier,
                    fcm_token = FCM.FCM_Token
                }, false);
            }
        );
    }

    public void GetVerificationCode(System.Object obj)
    {
        Debug.Log("LoginUI_OnGetVerificationCode");
    }

    public void RetrievePassword(System.Object obj)
    {
        Debug.Log("LoginUI_OnRetrievePassword");
    }

    #region FacebookSDK

    private void FacebookSDK_InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
            LoginWithFacebookSDK();
        }
        else
        {
            // No loading indicator has been shown yet at this point, so a failed init leaves the
            // screen as it was.
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// Given to FB.Init as the hide-Unity callback. timeScale 0 freezes time-scaled updates while
    /// the SDK covers the game, and 1 restores them.
    /// </summary>
    void FacebookSDK_OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            // Pause the game - we will need to hide
            Time.timeScale = 0;
        }
        else
        {
            // Resume the game - we're getting focus again
            Time.timeScale = 1;
        }
    }

    void LoginWithFacebookSDK()
    {
        List<string> perms = new List<string>(){"public_profile", "email", "user_friends"};

        // The user doesn't have these permissions. Ask for them.
        LoadingUI.Show();
        // The loading indicator shown here is hidden either when the user cancels in
        // FacebookSDK_AuthCallback or after the server replies in FacebookBasicInfosHandleResult.
        FB.LogInWithReadPermissions(perms, FacebookSDK_AuthCallback);
    }

    private void FacebookSDK_AuthCallback(ILoginResult result)
    {
        if (FB.IsLoggedIn)
        {
            // AccessToken class will have session details
            string token_string = Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
            // The token string is read before the Graph request so the closure can hand the same
            // token to the server login.
            FB.API("/me?fields=id,name,email", HttpMethod.GET, meResult => FacebookBasicInfosHandleResult(meResult, token_string));
        }
        else
        {
            Debug.Log("User cancelled login");
            LoadingUI.Hide();
        }
    }

    void FacebookBasicInfosHandleResult(IGraphResult meResult, string token_string)
    {
        // facebook logged
        API999K.FacebookLoginRequest loginRequest = new API999K.FacebookLoginRequest()
        {
            display_name = (string) meResult.ResultDictionary["name"],
            email = (string) meResult.ResultDictionary["email"],
            facebook_token = token_string,
            device_id = SystemInfo.deviceUniqueIdentifier,
            fcm_token = FCM.FCM_Token
           
        };

        API999K.FacebookLogin(
            loginRequest,
            error: (error) =>
            {
                LoadingUI.Hide();
                App.Reset();
                AccountAPIError.HandleError(error);
            },
            success: (response) =>
            {
                LoadingUI.Hide();
                App.Reset();

                HandleMeResponse(response);
            });
    }
    #endregion
}

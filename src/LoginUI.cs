/*
 * Holds the login form's inputs and buttons and turns clicks into calls on LoginScene. State picks
 * the visible panel by applying the enum member's name as a DynamicLayout key, so every
 * LoginFormState name must exist as a layout key. Email logins and signups send
 * AccountPasswordHash output rather than the typed password. The guest button builds its
 * credentials from the device identifier.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

using static RESTHub;

public class LoginUI : MonoBehaviour
{
    public enum LoginFormState
    {
        main, // buttons (login, signup)
        login,
        signup,
        passwordrecovery,
    }
    
    private LoginFormState _state;

    public LoginScene loginScene;

    public DynamicLayout dynamicLayout;

    public InputField nicknameInput;
    public InputField emailInput;
    public InputField passwordInput;
    public InputField verificationCodeInput;

    public LoginFormState State
    {
        get
        {
            return this._state;
        }
        // Setting State always reapplies the layout, even for an unchanged value; for example,
        // passwordrecovery applies the key "passwordrecovery".
        set
        {
            this._state = value;
            this.dynamicLayout.Apply(value.ToString());
        }
    }

    void Awake()
    {
        this.State = LoginFormState.main;
    }

    void ResetInputFields()
    {
        this.nicknameInput.text = null;
        this.emailInput.text = null;
        this.passwordInput.text = null;
        this.verificationCodeInput.text = null;
    }

    #region Click Handlers
    public void ButtonClicked_Facebook()
    {
        this.loginScene.LoginWithFacebook(null);
    }

    public void ButtonClicked_Signup()
    {
        this.ResetInputFields();
        this.State = LoginFormState.signup;
    }

    public void ButtonClicked_Login()
    {
        this.ResetInputFields();
        this.emailInput.text = this.loginScene.LastUsedEmail;
        this.State = LoginFormState.login;
    }

    public void ButtonClicked_ForgotPassword()
    {
        this.ResetInputFields();
        this.State = LoginFormState.passwordrecovery;
    }

    /// <summary>
    /// Closing password recovery returns to the login form; closing any other panel returns to
    /// main.
    /// </summary>
    public void ButtonClicked_Close()
    {
        if (this.State == LoginFormState.passwordrecovery)
        {
            this.State = LoginFormState.login;
        }
        else
        {
            this.State = LoginFormState.main;
        }
    }

    public void ButtonClicked_GetVerificationCode()
    {
        this.loginScene.GetVerificationCode(null);
    }

    public void ButtonClicked_Confirm_Login()
    {
        if (!AccountValidation.ValidateEmailPasswordWithAlert(
                this.emailInput.text,
                this.passwordInput.text))
        {
            return;
        }

        this.loginScene.Login(new API999K.LoginRequest()
        {
            email = this.emailInput.text,
            password = AccountPasswordHash.Hash(this.passwordInput.text)
        });
    }
    public void ButtonClicked_Confirm_Signup()
    {
        if (!AccountValidation.ValidateWithAlert(this.nicknameInput.text, this.emailInput.text, this.passwordInput.text))
        {
            return;
        }

        this.loginScene.Signup(new API999K.SignupRequest()
        {
            display_name = this.nicknameInput.text,
            email = this.emailInput.text,
            password = AccountPasswordHash.Hash(this.passwordInput.text)
        });
    }
    public void ButtonClicked_Guest()
    {
        String ID = SystemInfo.deviceUniqueIdentifier;
        // Strips every non-alphanumeric run, so "ab-12_cd" becomes "ab12cd".
        ID = Regex.Replace(ID, "[^a-zA-Z0-9]+", String.Empty);
        if (ID != null)
        {
            // The remainder keeps the sign of the hash and is then made non-negative, which gives
            // 0 to 99999999. For example, a hash of -123456789 gives -23456789, then 23456789,
            // which names the guest "Guest_23456789".
            int serial = ID.GetHashCode() % 100000000;
            if (serial < 0)
                serial = -serial;
            this.loginScene.Guest(new API999K.SignupRequest()
            {
                display_name = ("Guest_" + serial),
                email = ID + "@guests.example",
                password = ID.Substring(0, Math.Min(20, ID.Length))
            });
        }
        else
        {
            AppDialog.Ok("Please try again.");
        }
    }
    public void ButtonClicked_Confirm_PasswordRecovery()
    {
        this.loginScene.RetrievePassword(null);
    }
    #endregion
}

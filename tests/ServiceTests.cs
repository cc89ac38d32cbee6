/*
 * Drives the app's services that need no scene content through their public entry points. It
 * checks the results in statics, in the local cache and in the captions of open AppDialogs. Most
 * tests start a fresh app through Host; those that talk to a server use the Backend fixture shared
 * by the "backend" collection. Launch serves remote settings before the app starts and sets
 * settingsUsed, so Dispose resets those settings after the test. State that outlives Host.Start,
 * such as the IAP store fields and RemoteSettings values, is cleared by the tests that depend on
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>
/// The services without scene content: localization, the launch gate and maintenance schedule
/// (RemoteSettings), push (Firebase), purchases (Unity IAP), Facebook sign-in, the dev server
/// picker, account rules and card maths.
/// </summary>
[Collection("backend")]
public class ServiceTests : IDisposable
{
    /// <summary>
    /// Injected by xUnit for the "backend" collection; tests in one collection never run in
    /// parallel, which these tests need because they share statics.
    /// </summary>
    readonly Backend backend;
    /// <summary>
    /// Only Launch sets this, so only tests that served remote settings pay for the reset in
    /// Dispose.
    /// </summary>
    bool settingsUsed;

    public ServiceTests(Backend backend) { this.backend = backend; }

    public void Dispose()
    {
        // xUnit makes a new instance for each test and disposes it after that test, so the reset
        // runs at most once per test.
        if (!settingsUsed) return;
        // RemoteSettings keeps the values it read; leave none behind for other tests.
        Host.ServeRemoteSettings("{}");
        // Serving "{}" only changes what the next fetch reads; the forced update is what replaces
        // the values already held.
        RemoteSettings.ForceUpdate();
    }

    [Fact]
    public void LanguageChoiceIsKeptAndTextsFillTheirVariables()
    {
        Host.Start();
        Host.Overlays();
        // A random code, "x" plus eight hex characters, matches no shipped language file and
        // nothing left by an earlier run.
        string code = "x" + Guid.NewGuid().ToString("N").Substring(0, 8);
        // The file goes under Localization beside the test binary, where SetLanguage is expected
        // to find code + ".json".
        string file = Path.Combine(AppContext.BaseDirectory, "Localization", code + ".json");
        // Only error 602 gets a text, and it has a {code} variable; 777 has none, so its dialog is
        // expected to show the generic server message with the code appended.
        File.WriteAllText(file, "{\"account_error_602\":\"Wrong e-mail or password ({code})\"}");
        var raised = new List<string>();
        // The handler is kept in a variable so the finally block can remove this same delegate;
        // the event is static and would otherwise outlive the test.
        Action<string> onChanged = raised.Add;
        LocalizationService.LanguageChanged += onChanged;
        try
        {
            // A fresh start has no chosen language and reads as English.
            Assert.False(LocalizationService.HasSelectedLanguage);
            Assert.Equal("en", LocalizationService.CurrentLanguageCode);
            // The Thai toggle on the first-launch screen both sets "th" and records that a choice
            // was made.
            new GameObject("FirstLaunchScene").AddComponent<FirstLaunchScene>().OnToggleValueChanged_Thai(true);
            Assert.True(LocalizationService.HasSelectedLanguage);
            Assert.Equal("th", LocalizationService.CurrentLanguageCode);

            LocalizationService.SetLanguage(code);
            // One event per language set since subscribing, in order, ending with the new code.
            Assert.Equal(new[] { "en", "th", code }, raised);
            Assert.Equal(code, LocalizationService.CurrentLanguageCode);
            // Both errors are verbose API errors, so each is expected to open its own dialog.
            AccountAPIError.HandleError(new RESTHub.RESTError { apiError = true, apiErrorCode = 602, verbose = true });
            AccountAPIError.HandleError(new RESTHub.RESTError { apiError = true, apiErrorCode = 777, verbose = true });
            Assert.Equal(new[] { "Wrong e-mail or password (602)", "There is a problem with the server, please try again. (Error Code: 777)" }, Dialogs());
        }
        finally
        {
            // Done in finally, so a failed assert leaves neither the subscription nor the
            // temporary language file behind.
            LocalizationService.LanguageChanged -= onChanged;
            File.Delete(file);
        }
    }

    [Fact]
    public void LaunchGateWarnsOfVersionsAndBlocksUnsupportedAppsAndMaintenance()
    {
        const string update = "Please update app to latest version.";
        // Newer version out (the supported one is the app's own): a dialog, then on to login.
        Launch("{\"current-app-ios-version\":\"1.0.1\",\"support-app-ios-version\":\"1.0.0\"}");
        // CloseDialog fails unless exactly one dialog is open, so this also checks that the
        // warning is shown only once.
        Assert.Equal(update, CloseDialog());
        // Runs frames so the gate can move on after the dialog is closed.
        Host.Frames(10, 0.25f);
        // Reaching LoginScene shows that launch went on after the warning.
        Assert.Equal("LoginScene", SceneSwitcher.CurrentScene);

        // Deprecating (the app is at the warning version, and current): one dialog, then login.
        Launch("{\"warning-app-ios-version\":\"1.0.0\",\"current-app-ios-version\":\"1.0.0\"}");
        Assert.Equal(update, CloseDialog());
        Host.Frames(10, 0.25f);
        Assert.Equal("LoginScene", SceneSwitcher.CurrentScene);

        // Unsupported: blocked, the warning shown, no retry.
        var ui = Launch("{\"support-app-ios-version\":\"1.0.1\"}");
        Assert.Equal(update, CloseDialog());
        Host.Frames(10, 0.25f);
        // The app stays on LaunchScene: an unsupported version never proceeds.
        Assert.Equal("LaunchScene", SceneSwitcher.CurrentScene);
        // The warning is also copied into the scene's own text, so it stays visible after the
        // dialog closes.
        Assert.Equal(update, ui.warningMessage_Text.text);
        Assert.False(ui.loading_Text.gameObject.activeSelf);
        Assert.False(ui.retry_Button.activeSelf);

        // Maintenance: blocked with retry, the end time shown; once it is over, Retry launches.
        int end = Epoch.Current() + 90 * 60;
        // The expected time is local, in the current culture's short date and time formats,
        // matching the dialog text.
        DateTime back = Epoch.ConvertFromUnixTimestamp(end).ToLocalTime();
        ui = Launch("{\"maintenance-on\":true,\"maintenance-end\":" + end + "}");
        string text = CloseDialog();
        Assert.StartsWith("Our server is undergoing scheduled maintenance.", text);
        // Only the start and the end are compared, so the middle of the text is free to change.
        Assert.EndsWith(" We will be back online at about " + back.ToShortDateString() + " " + back.ToShortTimeString() + ".", text);
        Host.Frames(10, 0.25f);
        Assert.Equal("LaunchScene", SceneSwitcher.CurrentScene);
        // Unlike the unsupported case, maintenance leaves Retry visible.
        Assert.True(ui.retry_Button.activeSelf);
        // Maintenance is served as off before Retry, so the settings read again let launch
        // through.
        Host.ServeRemoteSettings("{\"maintenance-on\":false}");
        ui.Retry();
        Host.Frames(6, 0.25f);
        // No dialog this time: the gate passes straight on to login.
        Assert.Empty(Dialogs());
        Assert.Equal("LoginScene", SceneSwitcher.CurrentScene);
    }

    [Fact]
    public void ScheduledMaintenanceWarnsThenRestartsAtItsStart()
    {
        // A minute away: announced at launch, then the one-minute warning comes.
        Launch("{\"maintenance-on\":true,\"maintenance-start\":" + (Epoch.Current() + 62) + "}");
        Assert.StartsWith("Scheduled server maintenance happening soon", CloseDialog());
        Host.Frames(10, 0.25f);
        Assert.Equal("LoginScene", SceneSwitcher.CurrentScene);
        // The one-minute warning is expected once a minute or less is left, about two seconds
        // after launch; six seconds bound the wait.
        Host.Until(() => Dialogs().Length > 0, 6);
        Assert.Equal(new[] { "Warning : Server is undergoing in 1 min." }, Dialogs());
        // The warning does not move the app off LoginScene.
        Assert.Equal("LoginScene", SceneSwitcher.CurrentScene);

        // Seconds away: at its start the app restarts.
        Launch("{\"maintenance-on\":true,\"maintenance-start\":" + (Epoch.Current() + 3) + "}");
        CloseDialog();
        Host.Frames(10, 0.25f);
        Assert.Equal("LoginScene", SceneSwitcher.CurrentScene);
        // Returning to BaseScene is the restart, as App.Restart does in StartTests.
        Host.Until(() => SceneSwitcher.CurrentScene == "BaseScene", 8);
    }

    [Fact]
    public void PushedClubChangeLandsInTheLocalCache()
    {
        // The backend endpoint is needed because SignIn calls the real signup and login APIs.
        Host.StartApp(backend.EndPoint);
        // SignIn sends FCM.FCM_Token in the login request, so a token must already exist.
        Assert.False(string.IsNullOrEmpty(FCM.Instance.Token));
        SignIn();
        var changes = new List<Local.Change>();
        Local.OnChange += changes.Add;
        // The unique id cannot match a club stored by another test, and the owner is a different
        // user.
        string club = "{\"id\":\"c-push-" + Guid.NewGuid().ToString("N") + "\",\"alt_id\":\"599999\",\"owner_id\":\"u-other\",\"user_level\":3,"
            + "\"display_name\":\"Pushed Club\",\"member_count\":2,\"stat\":{\"game\":0,\"rake\":0,\"hand\":0},\"pending_members\":[]}";
        // One update item with scope "club" carrying the club object, the shape the "change"
        // handler reads.
        string content = "{\"items\":[{\"kind\":\"U\",\"scope\":\"club\",\"club\":" + club + "}]}";

        Push("notice", content);       // only "change" is handled
        Push("change", "{\"items\":"); // unreadable: logged, not thrown
        Assert.Empty(changes);
        Push("change", content);
        // A newly signed-up user has no clubs, so the pushed club must be the only one.
        var stored = Local.Cache.user.clubs.Single();
        Assert.Equal("Pushed Club", stored.display_name);
        // The event carries the very instance placed in the cache, not a copy.
        Assert.Same(stored, changes.Single().club);
    }

    [Fact]
    public void IapCreditsDiamondsOnlyForAPaidPurchaseAndConfirmsIt()
    {
        Host.StartApp(backend.EndPoint);
        Host.Overlays();
        // A new app process has no store connection; IAP keeps one in statics that outlive Host.Start.
        foreach (var name in new[] { "m_StoreController", "m_StoreExtensionProvider" })
            typeof(IAP).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        SignIn();
        // The balance is read before any purchase so both outcomes can be compared with it.
        int diamonds = Local.Cache.user.diamond;
        // Querying products on an inactive MenuScene is what starts the store initialization.
        Inactive<MenuScene>().QueryProducts();
        // Both flags are checked, so the wait does not end while initialization is still running.
        Host.Until(() => IAP.Instance.IsInitialized() && !IAP.Instance.IsInitializing);
        // The keys are sorted because a dictionary's key order is not defined.
        Assert.Equal(new[] { "diamond_pack_100", "diamond_pack_550" }, IAP.Instance.iap_product_list.Keys.OrderBy(k => k));
        var raw = Local.Cache.shop.Single(p => p.iap_product_id == "diamond_pack_100");
        // Built as the shop tab builds it; the iap_to_diamond strategy is what routes a paid
        // purchase to a diamond credit.
        var product = new MenuSceneUI_ShopTab.ProductInfo { id = raw.id, name = raw.name, rawProduct = raw,
            strategy = MenuSceneUI_ShopTab.ProductInfo.Strategy.iap_to_diamond, iap_product_id = raw.iap_product_id };

        IAP.Instance.BuyProduct(product);
        // Without PayNextPurchase the purchase is declined, and the reason is shown in the dialog.
        Assert.Equal("Purchase Failed: PaymentDeclined", CloseDialog());
        // A failed purchase removes the loading overlay and leaves the balance unchanged.
        Assert.Null(Object.FindObjectOfType<LoadingUI>());
        Assert.Equal(diamonds, Local.Cache.user.diamond);

        UnityPurchasing.PayNextPurchase();
        IAP.Instance.BuyProduct(product);
        // While the paid purchase is being confirmed with the server, the loading overlay stays
        // up.
        Assert.NotNull(Object.FindObjectOfType<LoadingUI>());
        Host.Until(() => Dialogs().Length > 0);
        Assert.Equal("Buying Success!", CloseDialog());
        // The credit is exactly the offer's diamond count added to the earlier balance.
        Assert.Equal(diamonds + raw.offer.diamond, Local.Cache.user.diamond);
        Assert.Null(Object.FindObjectOfType<LoadingUI>());
        // Confirmed: the store hands nothing back when it starts again.
        var nextStart = new StoreListener();
        // The store hands purchases that were never confirmed to ProcessPurchase again when it
        // starts, so an empty list means the app confirmed this one.
        UnityPurchasing.Initialize(nextStart, ConfigurationBuilder.Instance(StandardPurchasingModule.Instance()).AddProduct(raw.iap_product_id, ProductType.Consumable));
        Assert.Empty(nextStart.redelivered);
    }

    [Fact]
    public void ShopItemsTabOpensAfterTheStoreFailedToStart()
    {
        // No endpoint is given: only the local tab logic is exercised.
        Host.StartApp();
        // The store statics are cleared so the tab meets a store that has not started.
        foreach (var name in new[] { "m_StoreController", "m_StoreExtensionProvider" })
            typeof(IAP).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var shop = Inactive<MenuSceneUI_ShopTab>();
        // These are the references the tab's prefab would wire; the component is still inactive,
        // so none of its lifecycle has run yet.
        shop.itemsScrollView = new GameObject("items"); shop.diamondsScrollView = new GameObject("diamonds"); shop.IAP_LoadingPanel = new GameObject("loading");
        shop.itemsScrollView_Content = (RectTransform)new GameObject("itemsContent").transform;
        shop.diamondsScrollView_Content = (RectTransform)new GameObject("diamondsContent").transform;
        shop.itemsButtonHighlight = new GameObject("itemsButton").AddComponent<ButtonHighlight>();
        shop.diamondsButtonHighlight = new GameObject("diamondsButton").AddComponent<ButtonHighlight>();
        shop.itemsButtonHighlight.highlight = new GameObject("itemsOn"); shop.diamondsButtonHighlight.highlight = new GameObject("diamondsOn");
        // Activation runs the tab's lifecycle with every reference in place.
        shop.gameObject.SetActive(true);
        IAP.Instance.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable); // the store's answer
        // Switching tabs must still work after a failed store start.
        shop.ButtonClicked_Items();
        Assert.True(shop.itemsScrollView.activeSelf);
        Assert.False(shop.diamondsScrollView.activeSelf);
    }

    [Fact]
    public void FacebookSignInWithoutATokenFailsWithoutALoginRequest()
    {
        // Port 0 lets the OS pick a free port; the listener never accepts, but Pending reports any
        // connection that arrives.
        var server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        try
        {
            // The API points at this listener, so any login request would show up as a pending
            // connection.
            Host.StartApp("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
            Host.Overlays();
            var login = Inactive<LoginScene>();
            login.LoginWithFacebook(null); // the SDK is set up first (once a process)
            login.LoginWithFacebook(null); // then used as it is
            // Frames run for half a second, giving any request time to arrive before the check.
            var end = DateTime.UtcNow.AddSeconds(0.5);
            Host.Until(() => DateTime.UtcNow > end);
            Assert.False(server.Pending());
            Assert.Null(Object.FindObjectOfType<LoadingUI>());
            // No user was stored and the scene never left Bootstrap.
            Assert.Null(Local.Cache.user);
            Assert.Equal("Bootstrap", SceneSwitcher.CurrentScene);
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void DevServerPickerKeepsTheChoiceAndPointsTheApiAtIt()
    {
        // The custom server address used through the test.
        const string uri = "http://127.0.0.1:7001/api";
        Host.StartApp();
        var ui = DevMenu(Inactive<DevMenuScene>());
        // The toggle state is set before its handler is called, as the Toggle's value change would
        // do.
        ui.devToggle.isOn = true;
        ui.ToggleChanged_Dev(true);
        Assert.Equal(App.DEVELOPMENT_API_ENDPOINT, RESTHub.EndPoint);
        ui.customToggle.isOn = true;
        // Leaving Dev fires with false before Custom fires with true, the order a ToggleGroup
        // produces.
        ui.ToggleChanged_Dev(false);
        ui.ToggleChanged_Custom(true);
        ui.customInputField.text = uri;
        // Ending the edit both keeps the address and points RESTHub at it.
        ui.InputFieldEndEdit_Custom(uri);
        Assert.Equal(uri, RESTHub.EndPoint);
        Assert.Equal("Server : " + uri, ui.serverText.text);

        // Opened again, the menu restores the choice and points the API at it.
        RESTHub.EndPoint = App.PRODUCTION_API_ENDPOINT;
        // A new scene instance has nothing in memory, so it can only restore the choice from
        // PlayerPrefs.
        var reopened = new GameObject("DevMenuScene").AddComponent<DevMenuScene>();
        ui = reopened.devMenuUI = DevMenu(reopened);
        // One frame lets the new scene run its start-up and restore the choice.
        Host.Frames(1);
        Assert.Equal(uri, RESTHub.EndPoint);
        Assert.Equal(DevMenuScene.DevMenuSelectedServer.Custom, DevMenuScene.StaticSelectedServer);
        Assert.True(ui.customToggle.isOn);
        Assert.Equal(uri, ui.customInputField.text);

        // Sandbox has no address: the kept one is dropped and launching is refused.
        ui.sandboxToggle.isOn = true;
        // Choosing Sandbox sets a null endpoint and removes the kept custom address from
        // PlayerPrefs.
        ui.ToggleChanged_Sandbox(true);
        Assert.Null(RESTHub.EndPoint);
        Assert.False(PlayerPrefs.HasKey("DevMenuScene_CustomServerUri"));
        Assert.Equal("Sandbox", PlayerPrefs.GetString("DevMenuScene_SelectedServer"));
        // With no endpoint, launching is refused and the app stays on Bootstrap.
        ui.ButtonClicked_LaunchGame();
        Host.Frames(2);
        Assert.Equal("Bootstrap", SceneSwitcher.CurrentScene);
    }

    [Fact]
    public void AccountValidationChecksNameEmailAndPasswordInTurnAndAlerts()
    {
        Host.Start();
        Host.Overlays();
        const string email = "a.b-c@mail.example.com";
        // Checks run in the order name, email, password, and stop at the first failure; the first
        // case has a bad email and no password but reports only the nickname.
        var cases = new[]
        {
            ("", "no-email", "", "Please enter nickname"),
            ("abc", email, "12345678", "Nickname is too short (at least 4 characters"),
            ("abcd", "", "12345678", "Please enter email"),
            ("abcd", "a@b.c", "12345678", "Invalid email"),
            ("abcd", "a@b@c.com", "12345678", "Invalid email"),
            ("abcd", email, "", "Please enter password"),
            ("abcd", email, "1234567", "Password is too short (at least 8 characters"),
            ("abcd", email, "12345678", null),
        };
        foreach (var (name, mail, password, expected) in cases)
        {
            string message;
            // Validate returns true exactly when no message is set.
            Assert.Equal(expected == null, AccountValidation.Validate(name, mail, password, out message));
            Assert.Equal(expected, message);
        }
        // A long name without the at-sign is refused at once (bounded: a stuck check fails, not hangs).
        var longName = System.Threading.Tasks.Task.Run(() => AccountValidation.ValidateEmailPassword(new string('a', 40), "12345678", out _));
        Assert.True(longName.Wait(TimeSpan.FromSeconds(5)) && !longName.Result);
        // The WithAlert variants show a dialog only on failure, so the successful call adds none
        // and two dialogs remain.
        Assert.False(AccountValidation.ValidateEmailPasswordWithAlert(email, "short"));
        Assert.True(AccountValidation.ValidateWithAlert("abcd", email, "12345678"));
        Assert.False(AccountValidation.ValidateDisplayNameWithAlert(""));
        Assert.Equal(new[] { "Password is too short (at least 8 characters", "Please enter nickname" }, Dialogs());
    }

    [Fact]
    public void PasswordHashIsTheFirstTwentyLowercaseHexOfMd5()
    {
        // Hash output is what SignIn and SignUp send as the password, so these values are what the
        // backend receives.
        Assert.Equal("5f9d9438e11f2be7121e", AccountPasswordHash.Hash("password"));
        Assert.Equal("1c1106a7698ae0c6b281", AccountPasswordHash.Hash("รหัสผ่าน1")); // UTF-8 bytes
    }

    [Fact]
    public void CardIndexesGiveSuitNumberScoreTextAndColour()
    {
        // The indexes cover both ends of each rank range and the last card.
        int[] cards = { 0, 22, 32, 35, 36, 41, 47, 48, 51 };
        // The expected suits are the index modulo 4; for example, 22 gives 2 and 47 gives 3.
        Assert.Equal(new[] { 0, 2, 0, 3, 0, 1, 3, 0, 3 }, cards.Select(CardDisplay.GetSuit));
        // The expected ranks are index / 4 + 2, with the top rank read as ace 1; for example, 41 /
        // 4 = 10, plus 2 gives 12, and 48 / 4 + 2 = 14 becomes 1.
        Assert.Equal(new[] { 2, 7, 10, 10, 11, 12, 13, 1, 1 }, cards.Select(CardDisplay.GetNumber));
        // Jack, queen and king score 10 like the ten, and the ace scores 1.
        Assert.Equal(new[] { 2, 7, 10, 10, 10, 10, 10, 1, 1 }, cards.Select(CardDisplay.GetCardScore));
        Assert.Equal(new[] { "2", "7", "10", "10", "J", "Q", "K", "A", "A" }, cards.Select(CardDisplay.GetCardText));
        // Suits 1 and 2 are red, and 0 and 3 are black.
        Assert.Equal(new[] { Color.black, Color.red, Color.red, Color.black }, new[] { 0, 1, 2, 3 }.Select(CardDisplay.GetSuitColor));
        // For all 52 cards, ToCardIndex must turn the text and suit back into the same index.
        for (int i = 0; i < 52; i++)
            Assert.Equal(i, CardDisplay.ToCardIndex(CardDisplay.GetCardText(i), CardDisplay.GetSuit(i)));
        // "1" and "11" are not card texts (the ace is "A", the jack "J"), so they give -1, as does
        // an unknown text.
        Assert.Equal(new[] { -1, -1, -1 }, new[] { "1", "11", "X" }.Select(t => CardDisplay.ToCardIndex(t, 0)));
        // A negative index is expected to give suit 0.
        Assert.Equal(0, CardDisplay.GetSuit(-1));
    }

    // ---- helpers

    /// <summary>A fresh app with the given remote settings, launched as BaseScene does: LaunchScene added with its UI.</summary>
    LaunchSceneUI Launch(string settings)
    {
        // Marks the test so Dispose resets the remote settings served here.
        settingsUsed = true;
        Host.ServeRemoteSettings(settings);
        Host.StartApp();
        Host.Overlays();
        // Two frames let the added LaunchScene load before its UI is wired.
        SceneSwitcher.Add<LaunchScene>();
        Host.Frames(2);
        // The UI is created inactive so its lifecycle waits until its text, button and scene
        // references are set.
        var ui = Inactive<LaunchSceneUI>();
        ui.loading_Text = new GameObject("loading").AddComponent<Text>();
        ui.warningMessage_Text = new GameObject("warning").AddComponent<Text>();
        ui.retry_Button = new GameObject("retry");
        ui.launchScene = new GameObject("LaunchScene").AddComponent<LaunchScene>();
        // The scene and its UI point at each other, as the scene's own content would wire them.
        ui.launchScene.launchSceneUI = ui;
        ui.gameObject.SetActive(true);
        // Two frames let the UI start and the gate read the served settings.
        Host.Frames(2);
        return ui;
    }

    static DevMenuUI DevMenu(DevMenuScene scene)
    {
        var ui = Inactive<DevMenuUI>();
        ui.devMenuScene = scene;
        ui.serverText = ui.gameObject.AddComponent<Text>();
        ui.toggleGroup = ui.gameObject.AddComponent<ToggleGroup>();
        ui.customInputField = ui.gameObject.AddComponent<InputField>();
        // Every toggle joins the same group, so turning one on turns the others off.
        Func<Toggle> toggle = () => { var t = new GameObject("toggle").AddComponent<Toggle>(); t.group = ui.toggleGroup; return t; };
        ui.productionToggle = toggle(); ui.sandboxToggle = toggle(); ui.devToggle = toggle(); ui.customToggle = toggle();
        return ui;
    }

    /// <summary>Signs a new user up on the backend stand-in and stores the login response, as LoginScene does.</summary>
    static void SignIn()
    {
        // A unique email per call, so repeated runs never collide with earlier signups on the
        // shared backend.
        string email = "svc-" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@test.example";
        string password = AccountPasswordHash.Hash("secret-password");
        Host.Ok<API999K.SignupResponse>((e, s) => API999K.Signup(new API999K.SignupRequest { display_name = "Svc Player", email = email, password = password }, e, s));
        // Storing the login response fills Local.Cache.user, which the tests read afterwards.
        Local.Store(Host.Ok<API999K.LoginResponse>((e, s) => API999K.Login(new API999K.LoginRequest
            { email = email, password = password, device_id = SystemInfo.deviceUniqueIdentifier, fcm_token = FCM.FCM_Token }, e, s)));
    }

    static void Push(string type, string content)
    {
        // Only the "type" and "content" data entries are read by the handler; the message id is
        // unique per push.
        FirebaseMessaging.Receive(new FirebaseMessage { MessageId = Guid.NewGuid().ToString("N"), Data = { ["type"] = type, ["content"] = content } });
    }

    static T Inactive<T>() where T : Component
    {
        // The GameObject is deactivated before AddComponent, so Awake and OnEnable wait until the
        // test wires the fields and activates it.
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    static string[] Dialogs() { return Object.FindObjectsOfType<AppDialog>().Select(d => d.caption_Text.text).ToArray(); }

    /// <summary>Presses the only open dialog's button; returns its caption.</summary>
    static string CloseDialog()
    {
        // Single fails if no dialog or more than one dialog is open.
        var dialog = Object.FindObjectsOfType<AppDialog>().Single();
        string caption = dialog.caption_Text.text;
        // Presses button 0, then runs one frame so the close and whatever it triggers take effect.
        dialog.Close(0);
        Host.Frames(1);
        return caption;
    }

    sealed class StoreListener : IStoreListener
    {
        /// <summary>
        /// Product ids the store hands back on start-up.
        /// </summary>
        public readonly List<string> redelivered = new List<string>();
        public void OnInitialized(IStoreController controller, IExtensionProvider extensions) { }
        public void OnInitializeFailed(InitializationFailureReason error) { }
        /// <summary>
        /// Returning Pending keeps this listener from confirming anything itself.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) { redelivered.Add(e.purchasedProduct.definition.id); return PurchaseProcessingResult.Pending; }
        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) { }
    }
}

/*
 * Runs the main menu. It takes its starting tab from scene configuration and builds the UI from
 * the locally cached user. It also wraps the club, join and shop requests that the sub UIs call,
 * with LoadingUI shown until each reply. A Local.OnChange listener redraws every sub UI when the
 * user's own data changes, and Awake decides once, from a remote setting, whether clubs may be
 * created.
 */
using UnityEngine;
using static RESTHub;
using System;

public class MenuScene : ConfigurableScene
{
	public enum Tab
	{
		None,
		Shop,
		Notice,
		Play,
		Clubs,
		Profile,
	}

	private Tab sceneConfig_startTab;

	public override Type ConfigType
	{
		get { return typeof(Tab); }
	}

	/// <summary>
	/// Without a configuration the menu opens on the Profile tab.
	/// </summary>
	public override object DefaultConfig
	{
		get { return Tab.Profile; }
	}

	public override void Config(object config)
	{
		// This is an unboxing cast, so a config that is not a Tab throws here.
		this.sceneConfig_startTab = (Tab) config;
	}


	public MenuSceneUI menuSceneUI;
	public Backer backer;
    public bool IsClubCreateDisabled { get; private set; }


    void Awake()
    {
        // Disable club create button
        var version = RemoteSettings.GetString("club-create-disable-android-version");
        // A missing or malformed remote value makes the Version constructor throw, which disables
        // creation. Otherwise creation is disabled only when App.VERSION compares lower, such as
        // an app at 1.2 against a remote "1.3".
        try
        {
            var server_version = new Version(version);
            var compare = App.VERSION.CompareTo(server_version);
            {
                IsClubCreateDisabled = compare < 0;
            }
        }
        catch { IsClubCreateDisabled = true; }

        // Local.OnChange is a static event, so OnDestroy removes the handler to stop callbacks
        // into a destroyed scene.
        Local.OnChange += this.Local_OnChange;
    }

    void OnDestroy()
    {
        Local.OnChange -= this.Local_OnChange;
    }

    void Local_OnChange(Local.Change change)
    {
        if (change.Scope == Local.Change.ChangeScope.Me)
        {
            this.menuSceneUI.Invalidate();
        }

    }

    // Update is called once per frame
    void Update() {

        if (backer.IsBackable)
        {
            // Back first returns to the Play tab and only offers to quit from there.
            if(menuSceneUI.tabLayout.TargetedTab != Tab.Play)
            {
                menuSceneUI.tabLayout.MoveToPlay(false);
            }
            else
            {
                App.ShowQuitDialog();
            }
            
        }
    }

	void Start() {


        // we must have local data
        if (Local.Cache == null || Local.Cache.user == null)
		{
			// The menu cannot be built without a cached user, so the app restarts and nothing else
			// in Start runs.
			App.Restart ();
			return;
		}

		this.menuSceneUI.Init (sceneConfig_startTab);
		this.menuSceneUI.Invalidate ();

		QueryProducts ();
	}

	public void QueryProducts()
	{
		// query shop items first
		if(Local.Cache.shop == null)
		{
			// Listings are fetched only when none are cached. IAP is initialized after the listing
			// is stored, and a failed request is ignored.
			API999K.ShopListings(
				new API999K.ShopListingsRequest(),
				(error) => {
				},
				(response) => {
					Local.Store(response);
					IAP.Instance.Initialize();
				}
			);
		}
	}


	// subui handle
	public void CreateClub()
	{

        if (IsClubCreateDisabled)
        {
            AppDialog.Ok(LocalizationService.Get("global_createclub_disable", "Self create club feature is coming soon"));
            return;
        }

        LoadingUI.LocalizedShow("menuscene_clubs_creating", "Creating Club...");

		API999K.CreateClub (
			new API999K.CreateClubRequest (),
			Local.Cache.user.access_token,
			(error) => {
				LoadingUI.Hide ();
			},
			(response) => {
				LoadingUI.Hide ();
				Local.Store (response);

				// The new club is stored before switching, and the scene changes only when the
				// response carries a club.
				if (response.club != null) {
					this.GoToClubScene (response.club.id);
				}
			}
		);
		
	}

	public void GetClub(string club_alt_id, Action<Local.State.Club> success, Action<RESTError>error)
	{
		LoadingUI.LocalizedShow("menuscene_clubs_searching", "Searching...");
		API999K.GetClubs(
			null,
			club_alt_id,
			Local.Cache.user.access_token,
			(e) => {
				LoadingUI.Hide();
				error (e);
			},
			(response) => {
				// Only an exact alt_id match counts. With no match, a notification is shown and
				// error receives an application error.
				var club = Array.Find(response.clubs, c=> c.alt_id == club_alt_id);

				if(club == null)
				{
					NotificationUI.LocalizedShow("menuscene_clubs_clubnotfound", "Unable to find club " + club_alt_id, "clubid", club_alt_id);
					error(RESTError.ApplicationError("club not found in result"));
					LoadingUI.Hide();
				}
				else
				{
					success (club);
					LoadingUI.Hide();
				}
			}
		);
	}

	public void JoinClub(string club_alt_id, Action<API999K.RequestJoinClubResponse> success, Action<RESTError>error)
	{
		LoadingUI.LocalizedShow("menuscene_clubs_joining", "Joining...");
		API999K.RequestJoinClub(new API999K.RequestJoinClubRequest(), club_alt_id, Local.Cache.user.access_token,
			(e) => {
				LoadingUI.Hide();
				error(e);
			},
			(response) => {
				NotificationUI.LocalizedShow("menuscene_clubs_joinrequestsent", "Join request sent, please wait for admin approval");
				LoadingUI.Hide();
				success(response);
			}
		);
	}

	public void Shop(MenuSceneUI_ShopTab.ProductInfo productInfo, Action<API999K.ShopResponse> success, Action<RESTError> error)
	{
		LoadingUI.LocalizedShow("shop_buying", "Buying...");
		// The strategy enum is sent by its name, and the response is stored before success runs.
		API999K.Shop (
			new API999K.ShopRequest(){shop_id = productInfo.id},
			productInfo.strategy.ToString(),
			Local.Cache.user.access_token,
			(e) => {
				
				LoadingUI.Hide ();
				error (e);
			},
			(response) => {
				AppDialog.Ok(LocalizationService.Get("shop_buysuccess", "Buying Success!"));
				LoadingUI.Hide ();
				Local.Store (response);

				success (response);
			}
		);
	}


	#region change scene
	public void GoToClubScene(string club_id)
	{
        SceneSwitcher.Switch<ClubScene>(club_id);
	}

	public void GoToAccountsScene()
	{
		SceneSwitcher.Switch<AccountsScene>();
	}
		
	#endregion
}

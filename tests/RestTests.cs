/*
 * Runs the game's own scene scripts, Local cache and GlobalQuery against a running backend, then
 * checks what each REST job leaves in Local.Cache, PlayerPrefs, the scene switcher and the UI.
 * Every test calls Start first. It then builds its world with static helpers that call API999K
 * directly: SignUp and NewUser make accounts, SignIn loads one into Local, and NewClub, NewMember
 * and NewAgent build club rosters. Host.Ok and Host.Fail turn an (error, success) callback pair
 * into a result the test waits on, and Host.Until polls a condition, so asynchronous requests read
 * as sequential steps. Local.Cache is shared by every step, so where SignIn falls decides whose
 * view a test checks.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using User = Local.State.User;
using Club = Local.State.Club;

/// <summary>
/// The client's REST jobs against the backend stand-in, through the scene scripts and GlobalQuery
/// as the game joins them (scene scripts on inactive objects: their methods without their UI).
/// </summary>
[Collection("backend")]
public partial class RestTests
{
    /// <summary>
    /// The object xUnit shares across the "backend" collection; only its EndPoint is read here.
    /// </summary>
    readonly Backend backend;
    public RestTests(Backend backend) { this.backend = backend; }

    /// <summary>
    /// Every test calls this before anything else, so the app talks to the shared backend's end
    /// point.
    /// </summary>
    void Start()
    {
        Host.StartApp(backend.EndPoint);
        Host.Overlays();
    }

    /// <summary>
    /// Appends the first 10 hex digits of a new Guid in "N" form, e.g. Unique("u") is "u" followed
    /// by 10 hex characters. Names and emails therefore differ between tests that share one
    /// backend.
    /// </summary>
    static string Unique(string prefix) { return prefix + Guid.NewGuid().ToString("N").Substring(0, 10); }

    /// <summary>
    /// The GameObject is deactivated before AddComponent, so Unity runs none of the script's Awake,
    /// OnEnable or Start. Tests call the script's methods directly, without its scene lifecycle.
    /// </summary>
    static T Inactive<T>() where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// An inactive ClubScene bound by Config to one club id, which its club calls then use.
    /// </summary>
    static ClubScene ClubScene(string clubid)
    {
        var scene = Inactive<ClubScene>();
        scene.Config(clubid);
        return scene;
    }

    /// <summary>
    /// Both the scene name and IsReady are checked; waiting on the name alone would let a test read
    /// state before the switch finishes.
    /// </summary>
    static void SwitchedTo(string scene)
    {
        Host.Until(() => SceneSwitcher.CurrentScene == scene && SceneSwitcher.IsReady);
    }

    /// <summary>Signs a new account up; returns its email (the password is "password1").</summary>
    static string SignUp()
    {
        // A unique prefix on every address keeps repeated sign-ups from colliding on the shared
        // backend.
        string email = Unique("u") + "@test.example";
        Host.Ok<API999K.SignupResponse>((e, s) => API999K.Signup(new API999K.SignupRequest { display_name = Unique("Player"), email = email, password = "password1" }, e, s));
        return email;
    }

    /// <summary>A new account, logged in but not stored.</summary>
    static User NewUser()
    {
        string email = SignUp();
        // Only the me part of the login response is kept; it carries the id and access_token that
        // the later helpers pass to API999K.
        return Host.Ok<API999K.LoginResponse>((e, s) => API999K.Login(new API999K.LoginRequest { email = email, password = "password1" }, e, s)).me;
    }

    /// <summary>Makes the user the one in Local, as a login does.</summary>
    static User SignIn(User user)
    {
        // Clearing first means nothing from a previously signed-in user survives. Me is then
        // called with this user's token and its whole response stored, so the returned user is the
        // one Local now holds, with clubs as the server lists them.
        Local.ClearCache();
        Local.Store(Host.Ok<API999K.MeResponseBase>((e, s) => API999K.Me(user.access_token, e, s)));
        return Local.Cache.user;
    }

    static Club NewClub(User owner)
    {
        // Sent with an empty request, so the club takes the server's defaults. The caller's Local
        // is not updated, which is why tests build clubs before SignIn.
        return Host.Ok<API999K.CreateClubResponse>((e, s) => API999K.CreateClub(new API999K.CreateClubRequest(), owner.access_token, e, s)).club;
    }

    /// <summary>A new account that asked to join the club (and was accepted by the owner unless only asking).</summary>
    static User NewMember(Club club, User owner, bool onlyAsk = false)
    {
        var member = NewUser();
        // The join is asked by the club's alt_id, while the owner's answer names the club by id
        // and the asker by member id.
        Host.Ok<API999K.RequestJoinClubResponse>((e, s) => API999K.RequestJoinClub(new API999K.RequestJoinClubRequest(), club.alt_id, member.access_token, e, s));
        if (!onlyAsk)
            Host.Ok<API999K.RespondJoinClubResponse>((e, s) => API999K.RespondJoinClub(new API999K.RespondJoinClubRequest { user_request_id = member.id, isAccept = true }, club.id, owner.access_token, e, s));
        return member;
    }

    static User NewAgent(Club club, User owner)
    {
        var agent = NewMember(club, owner);
        // Promotion needs an accepted member, so the agent is first made through NewMember without
        // onlyAsk.
        Host.Ok<API999K.PromoteAgentResponse>((e, s) => API999K.PromoteAgent(new API999K.PromoteAgentRequest { member_id = agent.id }, club.id, owner.access_token, e, s));
        return agent;
    }

    /// <summary>A menu scene as its scene wires it, the club-create gate set by the remote config.</summary>
    static MenuScene Menu(string clubCreateDisableVersion)
    {
        // Serves a remote config whose only key is the club-create version gate, then ForceUpdate
        // makes RemoteSettings fetch it now. The test below shows "1.0.1" blocking creation and
        // "1.0.0" allowing it.
        Host.ServeRemoteSettings("{\"club-create-disable-android-version\":\"" + clubCreateDisableVersion + "\"}");
        RemoteSettings.ForceUpdate();
        // Built inactive so the backer, UI and version text are attached before activation.
        // Activating then runs MenuScene's lifecycle with those references set, unlike Inactive,
        // whose objects stay inactive.
        var go = new GameObject("MenuScene");
        go.SetActive(false);
        var menu = go.AddComponent<MenuScene>();
        menu.backer = go.AddComponent<Backer>();
        menu.menuSceneUI = go.AddComponent<MenuSceneUI>();
        menu.menuSceneUI.appVersion_Text = go.AddComponent<UnityEngine.UI.Text>();
        go.SetActive(true);
        return menu;
    }

    /// <summary>
    /// Null when Local holds no club with this id; tests use that to check a club was dropped or
    /// not yet fetched.
    /// </summary>
    static Club Cached(string clubid) { return Local.Cache.FindClub(clubid); }

    static AppDialog[] Dialogs()
    {
        // Only dialogs with a non-empty caption count, so AppDialog objects that show nothing are
        // ignored.
        return UnityEngine.Object.FindObjectsOfType<AppDialog>().Where(d => !string.IsNullOrEmpty(d.caption_Text.text)).ToArray();
    }

    static API999K.NewRoomFormData Room(int duration)
    {
        // Fixed table settings, with only a unique name and the duration in seconds varying; e.g.
        // Room(1800) is a half-hour table. players_limit 6 is what the club screen test reads back
        // as "0/6".
        return new API999K.NewRoomFormData { display_name = Unique("Room"), gameplay = "ninek", players_limit = 6, action_time = 15, blinds_small = 1, blinds_big = 2, buyin_min = 100, buyin_max = 1000, rake = 5, cap = 1, duration = duration, gamemode = "" };
    }

    // ---- auth

    [Fact]
    public void EmailLoginStoresAndSavesTheUserAndGoesToTheMenu_AWrongPasswordShowsTheAccountError()
    {
        Start();
        string email = SignUp();
        var login = Inactive<LoginScene>();

        // A wrong password comes first; the single dialog's caption must include the text "602".
        login.Login(new API999K.LoginRequest { email = email, password = "wrong-password" });
        Host.Until(() => Dialogs().Length == 1);
        Assert.Contains("602", Dialogs()[0].caption_Text.text);

        // The same scene object logs in again, so a failed attempt must leave nothing that blocks
        // the next login.
        login.Login(new API999K.LoginRequest { email = email, password = "password1" });
        SwitchedTo("MenuScene");
        Assert.Equal(email, Local.Cache.user.email);
        Assert.Contains(Local.Cache.user.access_token, PlayerPrefs.GetString("LOCAL_STORE"));
        Assert.Equal(email, login.LastUsedEmail);
        Assert.Equal(1, PlayerPrefs.GetInt("Login_First_Time"));
    }

    [Fact]
    public void AutoLoginFromTheCacheRefreshesMeAndGoesToTheMenu()
    {
        Start();
        var user = SignIn(NewUser());
        var club = NewClub(user);
        // NewClub bypasses Local, so the club is missing until the auto-login's Me refresh brings
        // it in. That absence is what proves the refresh happened.
        Assert.Null(Cached(club.id));

        // Left active, unlike Inactive, so LoginScene runs its own lifecycle and logs in from the
        // cached user without any call from the test.
        var login = new GameObject("LoginScene").AddComponent<LoginScene>();
        login.backer = login.gameObject.AddComponent<Backer>();
        SwitchedTo("MenuScene");
        Assert.Equal(user.id, Local.Cache.user.id);
        Assert.NotNull(Cached(club.id));
        Assert.Contains(club.id, PlayerPrefs.GetString("LOCAL_STORE"));
    }

    [Fact]
    public void GuestWhoseEmailExistsLogsInWithoutSavingTheEmail()
    {
        Start();
        // The suffix guarantees at least 20 characters for the password's Substring(0, 20):
        // "device" (6) plus 10 from Unique plus 10 digits is 26.
        string device = Unique("device") + "0123456789";
        // Name, email and password all derive from the device string. Math.Abs of the hash modulo
        // 100000000 gives a non-negative number of at most eight digits. The account is signed up
        // first, so the guest path finds an existing email and logs in.
        var guest = new API999K.SignupRequest { display_name = "Guest_" + Math.Abs(device.GetHashCode() % 100000000), email = device + "@guests.example", password = device.Substring(0, 20) };
        Host.Ok<API999K.SignupResponse>((e, s) => API999K.Signup(guest, e, s));

        Inactive<LoginScene>().Guest(guest);
        SwitchedTo("MenuScene");
        Assert.Equal(guest.email, Local.Cache.user.email);
        // A guest login must not remember its email: the key stays absent, so GetString returns
        // the null default.
        Assert.Null(PlayerPrefs.GetString("LAST_USED_EMAIL", null));
    }

    [Fact]
    public void SubAccountIsCreatedAndLoggedIntoAndTheParentSelectedBack()
    {
        Start();
        var parent = SignIn(NewUser());
        var accounts = Inactive<AccountsScene>();
        string name = Unique("Kid");
        object created = null;

        // The error callback fails the test and the success callback keeps the response. The
        // switch to the menu shows the new child account became the signed-in user, listing the
        // parent among its accounts.
        accounts.CreateNewAccount(name, e => Assert.Fail("signup-child failed"), r => created = r);
        SwitchedTo("MenuScene");
        Assert.NotNull(created);
        Assert.Equal(name, Local.Cache.user.display_name);
        Assert.NotEqual(parent.id, Local.Cache.user.id);
        Assert.Contains(Local.Cache.user.accounts, a => a.id == parent.id);

        // Switching back uses the parent's id. The wait ends only once Local holds the parent
        // again, whose accounts list must now name the child.
        accounts.SelectAccount(parent.id);
        Host.Until(() => Local.Cache.user != null && Local.Cache.user.id == parent.id);
        Assert.Contains(Local.Cache.user.accounts, a => a.display_name == name);
    }

    // ---- clubs

    [Fact]
    public void CreateClubStoresItAndOpensTheClubScene()
    {
        Start();
        var me = SignIn(NewUser());

        // The remote config gates club creation by app version (the app is 1.0.0).
        Menu("1.0.1").CreateClub();
        // With the gate at 1.0.1 exactly one captioned dialog appears, saying "coming soon".
        // ForceCloseAll clears it so the second menu's check starts without it.
        Assert.Contains("coming soon", Dialogs().Single().caption_Text.text);
        AppDialog.ForceCloseAll();
        Menu("1.0.0").CreateClub();
        SwitchedTo("ClubScene");
        // Assert.Single shows the signed-in user now holds exactly one club in Local after the
        // switch.
        var club = Assert.Single(Local.Cache.user.clubs);
        Assert.Equal(me.id, club.owner_id);
        Assert.Contains(club.id, PlayerPrefs.GetString("LOCAL_STORE"));
    }

    [Fact]
    public void FindClubByAltIdAndRequestToJoinIt_NoIdsIsRefusedUnsent()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        var me = SignIn(NewUser());
        var menu = Inactive<MenuScene>();

        // The scene methods take success before error, the reverse of Host.Ok's (e, s), hence the
        // swapped arguments. Finding a club does not put it in Local, as the next assert checks.
        var found = Host.Ok<Club>((e, s) => menu.GetClub(club.alt_id, s, e));
        Assert.Equal(club.id, found.id);
        Assert.Null(Cached(club.id));
        Host.Ok<API999K.RequestJoinClubResponse>((e, s) => menu.JoinClub(club.alt_id, s, e));
        // The join request is checked from the owner's side: a fresh Me with the owner's token
        // must list this user among the club's pending members.
        var ownerMe = Host.Ok<API999K.MeResponseBase>((e, s) => API999K.Me(owner.access_token, e, s)).me;
        Assert.Contains(ownerMe.FindClub(club.id).pending_members, m => m.id == me.id);

        // An alt id that matches no club comes back as an application error, not as a transport
        // failure.
        Assert.True(Host.Fail<Club>((e, s) => menu.GetClub("999999999", s, e)).applicationError);
        // GetClubs with no id list (null) and no alt id (empty) is refused as an application error
        // whose code is 0.
        var refused = Host.Fail<API999K.GetClubsResponse>((e, s) => API999K.GetClubs(null, "", me.access_token, e, s));
        Assert.True(refused.applicationError);
        Assert.Equal(0, refused.applicationErrorCode);
    }

    [Fact]
    public void AcceptAddsTheMemberAndRejectOnlyDropsTheRequest()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        var accepted = NewMember(club, owner, onlyAsk: true);
        var rejected = NewMember(club, owner, onlyAsk: true);
        SignIn(owner);
        // Both requests were made before SignIn, so the Me response that SignIn stores already
        // lists the two pending members.
        Assert.Equal(2, Cached(club.id).pending_members.Length);
        var scene = ClubScene(club.id);

        // AcceptOrReject takes no callbacks, so each outcome is awaited by polling Local.
        scene.AcceptOrReject(true, accepted.id);
        Host.Until(() => Cached(club.id).FindMember(accepted.id) != null);
        scene.AcceptOrReject(false, rejected.id);
        Host.Until(() => Cached(club.id).pending_members.Length == 0);
        Assert.Null(Cached(club.id).FindMember(rejected.id));
        // member_count 2 is the owner plus the accepted member; the rejected one only left the
        // pending list.
        Assert.Equal(2, Cached(club.id).member_count);
    }

    [Fact]
    public void KickRemovesTheMember()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        var member = NewMember(club, owner);
        SignIn(owner);
        var scene = ClubScene(club.id);
        // The member list is queried first, so Local holds the member that DeleteMember then
        // removes. The response echoes the kicked id, and the count drops from 2 to 1.
        Host.Ok<API999K.GetClubMembersResponse>((e, s) => scene.TryQueryMembers(e, s));
        Assert.NotNull(Cached(club.id).FindMember(member.id));

        var r = Host.Ok<API999K.DeleteClubMemberResponse>((e, s) => scene.DeleteMember(member.id, s, e));
        Assert.Equal(member.id, r.member_id);
        Assert.Null(Cached(club.id).FindMember(member.id));
        Assert.Equal(1, Cached(club.id).member_count);
    }

    [Fact]
    public void QuitDropsTheClub()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        // Quitting is done as the member. The club is in Local beforehand because the member was
        // accepted before SignIn.
        SignIn(NewMember(club, owner));
        Assert.NotNull(Cached(club.id));

        Host.Ok<API999K.QuitClubResponse>((e, s) => ClubScene(club.id).QuitClub(s, e));
        Assert.Null(Cached(club.id));
    }

    [Fact]
    public void DisbandArchivesAndDropsTheClub()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        SignIn(owner);

        // After a disband the club is gone from Local, and a GetClubs lookup by its alt id returns
        // an empty list.
        Host.Ok<API999K.ArchiveClubResponse>((e, s) => ClubScene(club.id).Disband(s, e));
        Assert.Null(Cached(club.id));
        Assert.Empty(Host.Ok<API999K.GetClubsResponse>((e, s) => API999K.GetClubs(null, club.alt_id, owner.access_token, e, s)).clubs);
    }

    [Fact]
    public void EditClubStoresTheEditAndTheAvatar_AFailedAvatarUploadStillStoresTheEdit()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        SignIn(owner);
        var scene = ClubScene(club.id);

        // EditClub answers with a Me response. Given avatar data, it also stores avatar_source
        // "ct" and a non-empty custom avatar id.
        Host.Ok<API999K.MeResponseBase>((e, s) => scene.EditClub("Renamed", "Hello", "AQID", s, e));
        Assert.Equal("Renamed", Cached(club.id).display_name);
        Assert.Equal("Hello", Cached(club.id).notice);
        Assert.Equal("ct", Cached(club.id).avatar_source);
        Assert.False(string.IsNullOrEmpty(Cached(club.id).avatar_custom_id));

        // the edit reaches the server; the avatar upload after it finds no server.
        bool done = false;
        // The end point is switched right after the call: the edit request already on its way
        // still reaches the server, while the avatar upload that follows it does not. done must
        // still be set and the text edit kept.
        scene.EditClub("Renamed again", "Bye", "AQID", r => done = true, e => Assert.Fail("edit failed"));
        RESTHub.EndPoint = DeadEndPoint();
        Host.Until(() => done);
        Assert.Equal("Renamed again", Cached(club.id).display_name);
        Assert.Equal("Bye", Cached(club.id).notice);
    }

    // ---- chips

    [Fact]
    public void SendAndClaimChipsOfAMember()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        var member = NewMember(club, owner);
        SignIn(owner);
        var scene = ClubScene(club.id);
        // Read before any transfer, so the final check is relative to whatever stock the new club
        // starts with.
        int pool = Cached(club.id).chip;

        // Worked: sending 300 and claiming back 100 leaves the member at 200 and the pool at pool
        // - 200, so chips only move between pool and member.
        Host.Ok<API999K.TransferChipResponse>((e, s) => scene.Sendout(member.id, 300, s, e));
        Assert.Equal(300, Cached(club.id).FindMember(member.id).chip);
        Host.Ok<API999K.ClaimChipResponse>((e, s) => scene.Claimback(member.id, 100, s, e));
        Assert.Equal(200, Cached(club.id).FindMember(member.id).chip);
        Assert.Equal(pool - 200, Cached(club.id).chip);
    }

    [Fact]
    public void SendAndClaimChipsOfAnAgentAndOfItsDownline()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        var agent = NewAgent(club, owner);
        var downline = NewMember(club, owner);
        // The owner attaches the downline through API999K before SignIn, so the owner's Local
        // already reflects it.
        Host.Ok<API999K.ChangeDownlinesResponse>((e, s) => API999K.ChangeDownlines(new API999K.ChangeDownlinesRequest { agent_id = agent.id, add_member_ids = new[] { downline.id } }, club.id, owner.access_token, e, s));
        SignIn(owner);
        var scene = ClubScene(club.id);
        // Worked: 500 sent to the agent and 100 claimed back leaves 400 in the agent's club_chip,
        // a separate field from a member's chip.
        Host.Ok<API999K.TransferAgentChipResponse>((e, s) => scene.SendoutAgent(agent.id, 500, s, e));
        Host.Ok<API999K.ClaimAgentChipResponse>((e, s) => scene.ClaimbackAgent(agent.id, 100, s, e));
        Assert.Equal(400, Cached(club.id).FindMember(agent.id).club_chip);

        // Now as the agent, in a fresh scene, with members queried so the agent's Local holds the
        // downline. 200 sent out of the agent's 400 and 50 claimed back gives downline 150 and
        // agent 400 - 200 + 50 = 250.
        SignIn(agent);
        scene = ClubScene(club.id);
        Host.Ok<API999K.GetClubMembersResponse>((e, s) => scene.TryQueryMembers(e, s));
        Host.Ok<API999K.TransferDownlineChipResponse>((e, s) => scene.SendoutDownline(downline.id, 200, s, e));
        Host.Ok<API999K.ClaimDownlineChipResponse>((e, s) => scene.ClaimbackDownline(downline.id, 50, s, e));
        Assert.Equal(150, Cached(club.id).FindMember(downline.id).chip);
        Assert.Equal(250, Cached(club.id).FindMember(agent.id).club_chip);
        // Three members as the agent sees the club: owner, agent and downline.
        Assert.Equal(3, Cached(club.id).members.Length);
    }

    [Fact]
    public void TradeRecordsPageTenAtATimeIntoTheListUntilTheLastKeyIsEmpty()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        var member = NewMember(club, owner);
        // Eleven transfers of 1 to 11 chips make eleven trade records whose received_chip equals
        // the amount, so the order they arrive in can be checked.
        for (int chip = 1; chip <= 11; chip++)
            Host.Ok<API999K.TransferChipResponse>((e, s) => API999K.TransferChip(new API999K.TransferChipRequest { member_id = member.id, chip = chip }, club.id, owner.access_token, e, s));
        SignIn(owner);

        // The counter dialog's list: rows made by the queue, a loading marker and a "see more" row.
        var content = (RectTransform)new GameObject("content").transform;
        var loading = new GameObject("loading");
        var seeMore = new GameObject("seeMore");
        loading.transform.SetParent(content);
        seeMore.transform.SetParent(content);
        var shown = new System.Collections.Generic.List<double>();
        // The row factory records each record's received_chip before making a MemberItem row under
        // content, so shown is the exact order in which the queue drew rows.
        var queue = new LoadingQueue(content, null, (ref API999K.GetTradeRecordsResponse.TradeRecord record) =>
        {
            shown.Add(record.received_chip);
            var row = new GameObject("row");
            row.transform.SetParent(content);
            return row.AddComponent<ClubSceneUI_MemberItem>();
        });
        // The helper gets the scene for its requests, the two markers to toggle and the queue to
        // fill.
        var log = new ClubScene_TransactionLogHelper(ClubScene(club.id), loading, seeMore, queue);

        // The loading marker turns on at once. Rows appear only when queue.Process runs, so every
        // wait drives the queue itself.
        log.TryLoadTradeRecords();
        Assert.True(loading.activeSelf);
        Host.Until(() => { queue.Process(); return shown.Count == 10; });
        // Newest first, ten per page: Range(2, 10) is 2..11, reversed to 11 down to 2, leaving 1
        // for the next page. With more to load, seeMore is shown and is the last child.
        Assert.Equal(Enumerable.Range(2, 10).Reverse().Select(c => (double)c), shown);
        Assert.False(loading.activeSelf);
        Assert.True(seeMore.activeSelf);
        Assert.Same(seeMore.transform, content.GetChild(content.childCount - 1));

        // The second page holds only the 1-chip record and ends the list, so seeMore is hidden.
        log.TrySeeMore();
        Host.Until(() => { queue.Process(); return shown.Count == 11; });
        Assert.Equal(1, shown[10]);
        Assert.False(seeMore.activeSelf);

        // Invalidated with a page on its way and reloaded at once: only the new request's page is drawn and kept.
        log.TryLoadTradeRecords();
        // Invalidating between two loads leaves the first request in flight. Waiting for 21 means
        // exactly one more page of ten was drawn (11 + 10).
        log.InvalidateTradeRecords();
        log.TryLoadTradeRecords();
        Host.Until(() => { queue.Process(); return shown.Count == 21; });
        // A further request awaited to completion gives the stale first response time to land. A
        // final Process must then draw nothing more, and cacheTransferLogs holds a single entry.
        Host.Ok<API999K.GetTradeRecordsResponse>((e, s) => ClubScene(club.id).GetTradeRecords(null, 10, s, e));
        queue.Process();
        Assert.Equal(21, shown.Count);
        Assert.Single(log.cacheTransferLogs);
    }

    // ---- members and agents

    [Fact]
    public void MembersListIsQueriedOnceAndOneMemberOnlyIfNotCached()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        NewMember(club, owner);
        SignIn(owner);
        var scene = ClubScene(club.id);

        // The first query loads 2 members and marks the owner as Owner; a second TryQueryMembers
        // returns false once the list is in Local.
        Host.Ok<API999K.GetClubMembersResponse>((e, s) => scene.TryQueryMembers(e, s));
        Assert.Equal(2, Cached(club.id).members.Length);
        Assert.Equal(Local.State.Club.Member.Type.Owner, Cached(club.id).GetMemberType(owner.id));
        Assert.False(scene.TryQueryMembers());

        // A member added after the list loaded is missing from Local. QueryClubMember fetches just
        // that member, and a repeat call returns false once it is cached.
        var late = NewMember(club, owner);
        Host.Ok<API999K.GetClubMemberResponse>((e, s) => GlobalQuery.QueryClubMember(club.id, late.id, true, e, s));
        Assert.Equal(Local.State.Club.Member.Type.Member, Cached(club.id).GetMemberType(late.id));
        Assert.False(GlobalQuery.QueryClubMember(club.id, late.id, true));
    }

    [Fact]
    public void PromoteAndDegradeChangeTheMemberType()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        var member = NewMember(club, owner);
        SignIn(owner);

        // The raw API is called and its response stored by hand, showing that promote and degrade
        // responses carry what Local needs to change the member type both ways.
        var promoted = Host.Ok<API999K.PromoteAgentResponse>((e, s) => API999K.PromoteAgent(new API999K.PromoteAgentRequest { member_id = member.id }, club.id, Local.Cache.user.access_token, e, s));
        Local.Store(promoted);
        Assert.Equal(member.display_name, promoted.agent.display_name);
        Assert.Equal(Local.State.Club.Member.Type.Agent, Cached(club.id).GetMemberType(member.id));
        Local.Store(Host.Ok<API999K.DegradeAgentResponse>((e, s) => API999K.DegradeAgent(new API999K.DegradeAgentRequest { agent_id = member.id }, club.id, Local.Cache.user.access_token, e, s)));
        Assert.Equal(Local.State.Club.Member.Type.Member, Cached(club.id).GetMemberType(member.id));
    }

    [Fact]
    public void DownlinesChangeMovesMembersUnderTheAgent_AgentDetailAnswers()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        var agent = NewAgent(club, owner);
        var member = NewMember(club, owner);
        SignIn(owner);
        var scene = ClubScene(club.id);
        Host.Ok<API999K.GetClubMembersResponse>((e, s) => scene.TryQueryMembers(e, s));

        // ChangeDownlines takes ids to add, then ids to remove. Adding the member makes it the
        // agent's only downline, typed Downline; removing it empties the list again.
        Host.Ok<API999K.ChangeDownlinesResponse>((e, s) => scene.ChangeDownlines(agent.id, new[] { member.id }, new string[0], s, e));
        Assert.Equal(new[] { member.id }, Cached(club.id).GetDownlineIds(agent.id));
        Assert.Equal(Local.State.Club.Member.Type.Downline, Cached(club.id).GetMemberType(member.id));
        Host.Ok<API999K.ChangeDownlinesResponse>((e, s) => scene.ChangeDownlines(agent.id, new string[0], new[] { member.id }, s, e));
        Assert.Empty(Cached(club.id).GetDownlineIds(agent.id));

        // A new agent with no games has a total sumWin of 0, yet lastWeek is present rather than
        // null.
        var detail = Host.Ok<API999K.GetAgentDetailResponse>((e, s) => scene.GetAgentDetail(agent.id, s, e));
        Assert.Equal(agent.id, detail.agent.id);
        Assert.Equal(0, detail.agent_detail.total.sumWin);
        Assert.NotNull(detail.agent_detail.lastWeek);
    }

    // ---- club screen

    /// <summary>A part of the club screen under parent, its UI parts wired; left inactive when asked.</summary>
    static T Part<T>(Component parent, ClubScene scene = null, bool active = true) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // Kept inactive while the parent, script and clubScene are set, so the script's
        // activation, when asked for, happens with its scene already in place.
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent.transform);
        var part = go.AddComponent<T>();
        // Only SubUI parts have a clubScene field; other scripts ignore the scene argument.
        if (part is ClubSceneUI.SubUI) (part as ClubSceneUI.SubUI).clubScene = scene;
        go.SetActive(active);
        // Awake and OnEnable run on activation, before Wire fills the fields; Start, a frame
        // later, sees them filled.
        return Wire(part);
    }

    /// <summary>
    /// Gives each unset public field of the script that holds a UI part (a UnityEngine.UI type, a
    /// layout, avatar, animation, GameObject or RectTransform) an object of its own under the script.
    /// </summary>
    static T Wire<T>(T script) where T : Component
    {
        // GetFields with no flags lists only public fields, so private fields are never wired.
        foreach (var f in script.GetType().GetFields())
        {
            var t = f.FieldType;
            // Fields that already hold an object are kept. Other field types, such as plain data
            // or other scripts, are skipped.
            if (f.GetValue(script) != null || !(t.Namespace == "UnityEngine.UI" || t == typeof(GameObject) || t == typeof(RectTransform) || t == typeof(DynamicLayout)
                || t == typeof(BounceIn) || t == typeof(AvatarVisibilityDetector) || typeof(AvatarImage).IsAssignableFrom(t))) continue;
            var go = new GameObject(f.Name);
            go.transform.SetParent(script.transform);
            // Each wired object is a child named after its field. GameObject fields get the object
            // itself and RectTransform fields its transform; every other type is added to it as a
            // component.
            f.SetValue(script, t == typeof(GameObject) ? go : t == typeof(RectTransform) ? go.transform : (object)go.AddComponent(t));
        }
        return script;
    }

    [Fact]
    public void ClubScreenListsEveryMemberAtTheCounterAndEachTablesLatestState()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        NewMember(club, owner);
        Host.Ok<API999K.CreateClubTableResponse>((e, s) => API999K.CreateClubTable(new API999K.CreateClubTableRequest { settings = Room(1800) }, club.id, owner.access_token, e, s));
        SignIn(owner);
        var root = new GameObject("ClubScene");
        root.SetActive(false);
        var scene = root.AddComponent<ClubScene>();
        scene.Config(club.id);
        // The screen root stays inactive while its UI script, rooms panel and counter dialog are
        // attached and linked to the scene, so one activation starts them all together.
        scene.clubSceneUI = Wire(root.AddComponent<ClubSceneUI>());
        scene.clubSceneUI.clubScene = scene;
        // The rooms panel gets both of its item objects before the root is activated.
        var rooms = Part<ClubSceneUI_RoomsPanel>(root.transform, scene);
        rooms.createRoomButton = Part<ClubSceneUI_RoomItem>(rooms);
        rooms.roomTemplate = Part<ClubSceneUI_RoomItem>(rooms);
        // The counter dialog starts hidden, as the screen's Init leaves it.
        var counter = Part<ClubSceneUI_CounterDialog>(root.transform, scene, false);
        counter.memberItem_template = Part<ClubSceneUI_MemberItem>(counter);
        root.SetActive(true);

        // Activation starts the screen's own loading. The wait ends once the single table is
        // listed and the owner's member record is in Local.
        Host.Until(() => rooms.roomsScrollView_itemsRoot.childCount == 1 && Cached(club.id).FindMember(owner.id) != null);
        var listed = rooms.roomsScrollView_itemsRoot.GetChild(0).GetComponent<ClubSceneUI_RoomItem>();
        // "0/6" is players seated over the 6-player limit set by Room.
        Assert.Equal("0/6", listed.member_Text.text);
        // An update of a listed table (a player sat down) is drawn on its item.
        var table = listed.table;
        // An UPDATE_TABLE change keeps the same tableid, duration and settings but sets
        // players_count to 3. The listed item must redraw to "3/6" at once, with no wait.
        Local.Store(Local.Change.UPDATE_TABLE(club.id, new Local.State.Club.Table { tableid = table.tableid, duration = table.duration, settings = table.settings, realtimedata = new Local.State.Club.Table.RealtimeData { players_count = 3 } }));
        Assert.Equal("3/6", listed.member_Text.text);

        // A member change pushed without a name: the counter still lists every member.
        Host.Ok<API999K.GetClubMembersResponse>((e, s) => scene.TryQueryMembers(e, s));
        // The pushed member carries only an id. Opening the counter afterwards must still give two
        // rows, owner and member, so a nameless update hides no one.
        Local.Store(Local.Change.UPDATE_MEMBER(club.id, new Local.State.Club.Member { id = owner.id }));
        counter.gameObject.SetActive(true);
        Host.Until(() => counter.membersScrollView_contentRoot.childCount == 2);
    }

    [Fact]
    public void AgentDialogListsMembersOnItsFirstOpenAndLoadsTheAgentsTradeRecords()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        var agent = NewAgent(club, owner);
        var member = NewMember(club, owner);
        Host.Ok<API999K.TransferAgentChipResponse>((e, s) => API999K.TransferAgentChip(new API999K.TransferAgentChipRequest { agent_id = agent.id, chip = 500 }, club.id, owner.access_token, e, s));
        SignIn(owner);
        var scene = ClubScene(club.id);
        Host.Ok<API999K.GetClubMembersResponse>((e, s) => scene.TryQueryMembers(e, s));
        // Opened from the member details before the club screen's Invalidate has reached it.
        var dialog = Part<ClubSceneUI_AgentDialog>(null, scene, false);
        dialog.memberItem_template = Part<ClubSceneUI_MemberItem>(dialog);
        var rows = dialog.membersScrollView_contentRoot;

        dialog.Show(agent.id);
        // Exactly one row, and it is the plain member's.
        Host.Until(() => rows.childCount == 1);
        Assert.Equal(member.id, rows.GetChild(0).GetComponent<ClubSceneUI_MemberItem>().member_id);
        // Switching to the grant-downline-credit view reloads the rows. The wait ends on the 500
        // chips the owner sent the agent before SignIn.
        dialog.ButtonClicked_View_GrantDownlineCredit();
        Host.Until(() => rows.childCount == 1 && rows.GetChild(0).GetComponent<ClubSceneUI_MemberItem>().traderecord_chip_Text.text == "500");
    }

    [Fact]
    public void MemberRoleChangeThatFailsIsShownAndTheRoleTogglesGoBack()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        var member = NewMember(club, owner);
        var agent = NewAgent(club, owner);
        SignIn(owner);
        var scene = ClubScene(club.id);
        Host.Ok<API999K.GetClubMembersResponse>((e, s) => scene.TryQueryMembers(e, s));
        // Another admin's device kicks the member and degrades the agent; this cache still has them as they were.
        Host.Ok<API999K.DeleteClubMemberResponse>((e, s) => API999K.KickClubMember(new API999K.DeleteClubMemberRequest { member_id = member.id }, club.id, owner.access_token, e, s));
        Host.Ok<API999K.DegradeAgentResponse>((e, s) => API999K.DegradeAgent(new API999K.DegradeAgentRequest { agent_id = agent.id }, club.id, owner.access_token, e, s));
        var dialog = Part<ClubSceneUI_MemberDetailsDialog>(null, scene, false);
        // The role toggles are joined to the dialog's group by hand, so turning one on turns the
        // other off, which the final checks rely on.
        dialog.roleToggle_member.group = dialog.roleToggle_agent.group = dialog.roleToggleGroup;
        // Reads the text of the NotificationUI found, or null when none exists, so each wait ends
        // once a notification is up.
        Func<string> notice = () => { var n = UnityEngine.Object.FindObjectOfType<NotificationUI>(); return n == null ? null : n.notifcationText.text; };

        // The member was already kicked on the server, so promoting fails. After the confirmation
        // is closed with Close(0) and the failure is shown, the toggles must be back on Member.
        dialog.Show(member.id);
        dialog.roleToggle_agent.isOn = true;
        dialog.RoleSelected_Agent(true);
        Dialogs().Single().Close(0);
        Host.Until(() => notice() != null);
        Assert.True(dialog.roleToggle_member.isOn && !dialog.roleToggle_agent.isOn);

        // Hiding the notification and letting a frame pass removes it, so the next wait sees only
        // the agent case's notice.
        NotificationUI.Hide();
        Host.Frames(1);
        // The agent was already degraded on the server, so the change to Member fails the same way
        // and the toggles go back to Agent.
        dialog.Show(agent.id);
        dialog.roleToggle_member.isOn = true;
        dialog.RoleSelected_Member(true);
        Dialogs().Single().Close(0);
        Host.Until(() => notice() != null);
        Assert.True(dialog.roleToggle_agent.isOn && !dialog.roleToggle_member.isOn);
    }

    // ---- tables

    [Fact]
    public void TablesListKeepsOnlyTablesWithTimeLeft()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        var open = Host.Ok<API999K.CreateClubTableResponse>((e, s) => API999K.CreateClubTable(new API999K.CreateClubTableRequest { settings = Room(1800) }, club.id, owner.access_token, e, s)).table;
        Host.Ok<API999K.CreateClubTableResponse>((e, s) => API999K.CreateClubTable(new API999K.CreateClubTableRequest { settings = Room(1800) }, club.id, owner.access_token, e, s));
        SignIn(owner);

        // The second table comes back as started half an hour ago: no time left.
        var r = Host.Ok<API999K.GetClubTablesResponse>((e, s) => GlobalQuery.QueryClubTables(club.id, true, e, x => { x.tables[1].starttime = Epoch.Current() - 1800; s(x); }));
        Assert.Equal(2, r.tables.Length);
        var table = Assert.Single(Cached(club.id).tables);
        Assert.Equal(open.tableid, table.tableid);
        // The fresh table has its full 1800 seconds left, and a repeat query returns false once
        // the tables are in Local.
        Assert.Equal(1800, table.TimeLeftInSeconds);
        Assert.False(GlobalQuery.QueryClubTables(club.id, true));
    }

    [Fact]
    public void CreateRoomStoresTheTableAndEntersIt()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        SignIn(owner);
        var settings = Room(3600);

        // CreateRoom stores the table and enters it: the switch to GameScene and a GambitEngine
        // client for that tableid tagged with the club id show both happened.
        ClubScene(club.id).CreateRoom(settings);
        SwitchedTo("GameScene");
        var table = Assert.Single(Cached(club.id).tables);
        Assert.Equal(settings.display_name, table.settings.display_name);
        var client = GambitEngine.Instance.GetClient(table.tableid);
        Assert.Equal(club.id, client.Info.club_id);
    }

    // ---- shop

    [Fact]
    public void MenuShopListsProductsAndBuysGoldWithDiamonds()
    {
        Start();
        var me = SignIn(NewUser());
        var menu = Inactive<MenuScene>();

        // QueryProducts fills Local.Cache.shop asynchronously, so the test waits for it to be
        // non-null.
        menu.QueryProducts();
        Host.Until(() => Local.Cache.shop != null);
        var gold = Local.Cache.shop.First(p => p.strategy == "diamond_to_gold");
        // The ProductInfo is built by hand, with the raw product kept alongside its id, name and
        // strategy.
        var info = new MenuSceneUI_ShopTab.ProductInfo { id = gold.id, name = gold.name, strategy = MenuSceneUI_ShopTab.ProductInfo.Strategy.diamond_to_gold, rawProduct = gold };
        Host.Ok<API999K.ShopResponse>((e, s) => menu.Shop(info, s, e));
        // Buying costs exactly demand.diamond. The gold check holds only if the new account starts
        // with no gold, as it then equals offer.gold.
        Assert.Equal(me.diamond - gold.demand.diamond, Local.Cache.user.diamond);
        Assert.Equal(gold.offer.gold, Local.Cache.user.gold);
        Assert.Single(Dialogs());
    }

    [Fact]
    public void ClubShopTurnsDiamondsIntoClubChips()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        SignIn(owner);
        var shop = Host.Ok<API999K.ShopListingsResponse>((e, s) => API999K.ShopListings(new API999K.ShopListingsRequest(), e, s));
        Local.Store(shop);
        var product = Local.Cache.shop.First(p => p.strategy == "diamond_to_club_chip");
        // rate is chips per diamond by integer division. E.g. a product demanding 10 diamonds for
        // 1000 chips gives rate 100, so the order below asks 20 diamonds for 2000 chips.
        int rate = product.offer.chip / product.demand.diamond;

        Host.Ok<API999K.ShopResponse>((e, s) => ClubScene(club.id).ClubShop(product.id, product.strategy, 2 * product.demand.diamond, 2 * product.demand.diamond * rate, s, e));
        // club.chip is the stock from NewClub, before any purchase. The owner pays twice
        // demand.diamond, and the club's stock grows by twice offer.chip.
        Assert.Equal(owner.diamond - 2 * product.demand.diamond, Local.Cache.user.diamond);
        Assert.Equal(club.chip + 2 * product.offer.chip, Cached(club.id).chip);
    }

    // ---- avatars

    [Fact]
    public void OwnAvatarUploadsAndDownloadsIntoTheAvatarImage()
    {
        Start();
        SignIn(NewUser());
        // A short byte array, sent base64-encoded and compared byte for byte after the round trip.
        byte[] picture = { 137, 80, 78, 71, 1, 2, 3 };

        Local.Store(Host.Ok<API999K.UploadMeResponse>((e, s) => API999K.UploadMe(new API999K.UploadRequest { source = "ct", avatar = Convert.ToBase64String(picture) }, e, s)));
        Assert.Equal("ct", Local.Cache.user.avatar_source);
        // AvatarImage, added beside the RawImage, loads the stored user's avatar. The test waits
        // for a texture, then compares its bytes with the upload.
        var image = new GameObject("avatar").AddComponent<UnityEngine.UI.RawImage>();
        image.gameObject.AddComponent<AvatarImage>().LoadAvatar(Local.Cache.user);
        Host.Until(() => image.texture != null);
        Assert.Equal(picture, ((Texture2D)image.texture).bytes);
    }

    // ---- push

    [Fact]
    public void ServerPushChangesUpdateLocal_TheFirstClubOfAUserWithoutClubsIsAnnounced()
    {
        Start();
        // a 'me' without a clubs list
        Local.Store(JsonUtility.FromJson<API999K.MeResponseBase>("{\"ok\":true,\"me\":{\"id\":\"u1\",\"access_token\":\"t1\",\"display_name\":\"Alice\"}}"));
        Assert.Null(Local.Cache.user.clubs);
        var changes = new System.Collections.Generic.List<string>();
        // Each change is recorded as kind and scope, so the order in which Local applies pushed
        // items can be compared.
        Local.OnChange += c => changes.Add(c.kind + " " + c.scope);

        // One "change" push carries four items in order: the club, a member, a table, then that
        // member's deletion. The club update must create the clubs list for a user who had none.
        ServerPush.Handle("change", "{\"items\":["
            + "{\"kind\":\"U\",\"scope\":\"club\",\"club\":{\"id\":\"c1\",\"alt_id\":\"500001\",\"owner_id\":\"u1\",\"display_name\":\"Club\"}},"
            + "{\"kind\":\"U\",\"scope\":\"member\",\"clubid\":\"c1\",\"member\":{\"id\":\"m1\",\"chip\":5,\"level\":3}},"
            + "{\"kind\":\"U\",\"scope\":\"table\",\"clubid\":\"c1\",\"table\":{\"tableid\":\"t1\",\"duration\":600,\"settings\":{\"gameplay\":\"ninek\"}}},"
            + "{\"kind\":\"D\",\"scope\":\"member\",\"clubid\":\"c1\",\"memberid\":\"m1\"}]}");
        // The "notice" push's club deletion raises no change and leaves the club in Local: the
        // expected list stops at the four items and Cached still finds c1.
        ServerPush.Handle("notice", "{\"items\":[{\"kind\":\"D\",\"scope\":\"club\",\"clubid\":\"c1\"}]}");

        Assert.Equal(new[] { "U club", "U member", "U table", "D member" }, changes);
        Assert.Equal("Club", Cached("c1").display_name);
        // The member that was added and then deleted leaves members empty rather than null, and
        // the table stays listed.
        Assert.Empty(Cached("c1").members);
        Assert.Equal("t1", Assert.Single(Cached("c1").tables).tableid);
    }
}

/*
 * Tests how REST failures are handled. Some tests set up through Start(), and the rest are pointed
 * by Host.StartApp at a local Listener that gives replies on demand. Each test drives calls
 * through Host.Ok, Host.Fail or raw callbacks and steps frames with Host.Frames or Host.Until. It
 * then checks error codes, the Local cache, PlayerPrefs, the current scene and whether a
 * NotificationUI exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using static RESTHub;

/// <summary>
/// The error paths the REST jobs rest on: error codes, fatal errors, replies outside the contract,
/// stalled calls and calls across a scene switch.
/// </summary>
public partial class RestTests
{
    /// <summary>
    /// An HTTP listener on this machine for replies the backend never gives: each request gets
    /// answer()'s status and body, or is held open unanswered while answer() gives null.
    /// </summary>
    sealed class Listener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, and EndPoint reads the one chosen.
        /// </summary>
        readonly TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Every accepted connection is kept so that Dispose can close those left open unanswered.
        /// </summary>
        readonly List<TcpClient> clients = new List<TcpClient>();
        readonly Func<Tuple<int, string>> answer;
        /// <summary>
        /// This counter is incremented on the serving threads and read by the test thread, hence
        /// Interlocked and Volatile.
        /// </summary>
        int requests;

        public Listener(Func<Tuple<int, string>> answer)
        {
            this.answer = answer;
            tcp.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public string EndPoint { get { return "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port; } }
        public int Requests { get { return Volatile.Read(ref requests); } }

        void Accept()
        {
            // The loop ends when Dispose stops the listener and AcceptTcpClient throws. Each
            // connection gets its own thread, so a held connection blocks no other.
            while (true)
            {
                TcpClient client;
                try { client = tcp.AcceptTcpClient(); } catch { return; }
                lock (clients) clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                int length = 0;
                // Reads header lines up to the blank line that ends them; 15 is the length of
                // "Content-Length:".
                for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)) length = int.Parse(line.Substring(15).Trim());
                var body = new char[length];
                // The body is read in full before the request is counted, so Requests counts only
                // requests that fully arrived.
                for (int read = 0; read < length; ) read += reader.Read(body, read, length - read);
                Interlocked.Increment(ref requests);
                // answer() runs once per request, so a test can change or block the reply between
                // calls. A null answer leaves the socket open with no reply, which the client sees
                // as a stalled call.
                var reply = answer();
                if (reply == null) return;
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Item2);
                stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + reply.Item1 + " Reply\r\nContent-Type: application/json\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n"));
                stream.Write(bytes);
                client.Close();
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            tcp.Stop();
            lock (clients) foreach (var client in clients) client.Close();
        }
    }

    /// <summary>An address on this machine where nothing listens.</summary>
    static string DeadEndPoint()
    {
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();
        return "http://127.0.0.1:" + port;
    }

    /// <summary>
    /// A signed-in user reply with an access token, used both to seed the local store and as a
    /// canned success reply.
    /// </summary>
    const string StaleMe = "{\"ok\":true,\"me\":{\"id\":\"u-stale\",\"access_token\":\"stale-token\",\"display_name\":\"Stale\",\"clubs\":[]}}";

    static bool NotificationShown { get { return UnityEngine.Object.FindObjectOfType<NotificationUI>() != null; } }

    [Fact]
    public void ErrorCodes605_611_616DropTheClubOrOnlyTheTableOrMemberGiven()
    {
        Start();
        var owner = NewUser();
        var club = NewClub(owner);
        var quitter = NewMember(club, owner);
        var kicked = NewMember(club, owner);
        var gone = NewMember(club, owner);
        // A table is made while the club still exists, for the case of 611 with a table id at the
        // end.
        var table = Host.Ok<API999K.CreateClubTableResponse>((e, s) => API999K.CreateClubTable(new API999K.CreateClubTableRequest { settings = Room(1800) }, club.id, owner.access_token, e, s)).table;
        Func<RESTError> queryTables = () => Host.Fail<API999K.GetClubTablesResponse>((e, s) => GlobalQuery.QueryClubTables(club.id, false, e, s));

        // 616 without a member id: quit meanwhile on another device, the club goes
        SignIn(quitter);
        // The quit goes straight to the API rather than through the app, so only the following
        // query learns of it.
        Host.Ok<API999K.QuitClubResponse>((e, s) => API999K.QuitClub(new API999K.QuitClubRequest(), club.id, quitter.access_token, e, s));
        Assert.Equal(616, queryTables().apiErrorCode);
        Assert.Null(Cached(club.id));

        // 605: kicked meanwhile, the club goes
        SignIn(kicked);
        Host.Ok<API999K.DeleteClubMemberResponse>((e, s) => API999K.KickClubMember(new API999K.DeleteClubMemberRequest { member_id = kicked.id }, club.id, owner.access_token, e, s));
        Assert.Equal(605, queryTables().apiErrorCode);
        Assert.Null(Cached(club.id));

        // 616 with a member id: the member left meanwhile, only that member goes
        SignIn(owner);
        var scene = ClubScene(club.id);
        Host.Ok<API999K.GetClubMembersResponse>((e, s) => scene.TryQueryMembers(e, s));
        Host.Ok<API999K.QuitClubResponse>((e, s) => API999K.QuitClub(new API999K.QuitClubRequest(), club.id, gone.access_token, e, s));
        // DeleteMember takes the success callback before the error callback, the reverse of the
        // API calls.
        Assert.Equal(616, Host.Fail<API999K.DeleteClubMemberResponse>((e, s) => scene.DeleteMember(gone.id, s, e)).apiErrorCode);
        Assert.Null(Cached(club.id).FindMember(gone.id));
        Assert.NotNull(Cached(club.id).FindMember(owner.id));

        // 611 with a table id: only the table goes; without one, the club goes
        Host.Ok<API999K.GetClubTablesResponse>((e, s) => GlobalQuery.QueryClubTables(club.id, false, e, s));
        Host.Ok<API999K.ArchiveClubResponse>((e, s) => API999K.ArchiveClub(new API999K.ArchiveClubRequest(), club.id, owner.access_token, e, s));
        // Auth on the archived club's table fails with 611 naming that table, which empties only
        // the cached tables. The table query that follows carries no table id and drops the whole
        // club.
        Assert.Equal(611, Host.Fail<GambitClient>((e, s) => Sessions.Auth(table.tableid, club.id, false, e, s)).apiErrorCode);
        Assert.Empty(Cached(club.id).tables);
        Assert.Equal(611, queryTables().apiErrorCode);
        Assert.Null(Cached(club.id));
    }

    [Fact]
    public void FatalApiErrorClearsTheCacheAndRestartsAtBaseScene()
    {
        Start();
        Local.Store(JsonUtility.FromJson<API999K.MeResponseBase>(StaleMe));
        Assert.True(PlayerPrefs.HasKey("LOCAL_STORE"));

        // The stored stale token ends in a fatal error, which wipes both the in-memory user and
        // the saved key.
        var error = Host.Fail<API999K.MeResponseBase>((e, s) => GlobalQuery.Me(true, e, s));
        Assert.True(error.fatal);
        Assert.Null(Local.Cache.user);
        Assert.False(PlayerPrefs.HasKey("LOCAL_STORE"));
        // The restart is queued: the scene name only becomes BaseScene once frames run, because
        // loads complete on a later frame.
        Assert.Equal("Bootstrap", SceneSwitcher.CurrentScene);
        Host.Frames(5);
        Assert.Equal("BaseScene", SceneSwitcher.CurrentScene);
    }

    [Fact]
    public void NotOkReplyFailsQuietlyAndAnErrorBodyThatIsNotJsonIsUnreachable()
    {
        var reply = Tuple.Create(200, "{\"ok\":false}");
        using (var listener = new Listener(() => reply))
        {
            Host.StartApp(listener.EndPoint);
            Host.Overlays();
            bool succeeded = false;

            // The success callback is wrapped to prove that a 200 reply with ok false never
            // reaches it.
            var notOk = Host.Fail<API999K.MeResponseBase>((e, s) => API999K.Me("t", e, r => { succeeded = true; s(r); }));
            Assert.False(succeeded);
            Assert.Equal(RESTErrorCode.NotOk, notOk.systemErrorCode);
            Assert.False(NotificationShown);

            // A 502 whose body is HTML rather than JSON is reported as Unreachable and brings up a
            // notification, unlike the quiet NotOk.
            reply = Tuple.Create(502, "<html>bad gateway</html>");
            var unreachable = Host.Fail<API999K.MeResponseBase>((e, s) => API999K.Me("t", e, s));
            Assert.Equal(RESTErrorCode.Unreachable, unreachable.systemErrorCode);
            Assert.True(NotificationShown);
        }
    }

    [Fact]
    public void StalledCallIsResentOnceAndTimesOutAfterTenSeconds_AbortAllReachesTheCallbacks()
    {
        using (var silent = new Listener(() => null))
        {
            Host.StartApp(silent.EndPoint);
            Host.Overlays();
            RESTError stalled = null;

            // Nothing ever answers. Nine frames stepped with 1f bring no error, then the single
            // resend arrives as the second request. One more such frame gives Timeout, matching
            // the ten seconds in the test name.
            API999K.Me("t", e => stalled = e, r => { });
            Assert.True(SpinWait.SpinUntil(() => silent.Requests == 1, 5000));
            Host.Frames(9, 1f);
            Assert.Null(stalled);
            Assert.True(SpinWait.SpinUntil(() => silent.Requests == 2, 5000));
            Host.Frames(1, 1f);
            Assert.Equal(RESTErrorCode.Timeout, stalled.systemErrorCode);

            var aborted = new List<RESTError>();
            // Two calls are left in flight; AbortAll calls no callback at once, and both get
            // Aborted only on the next frame.
            API999K.Me("t", aborted.Add, r => { });
            API999K.GetClubMembers("c", "t", aborted.Add, r => { });
            Host.Frames(1);
            RESTHub.AbortAll();
            Assert.Empty(aborted);
            Host.Frames(1);
            Assert.Equal(new[] { RESTErrorCode.Aborted, RESTErrorCode.Aborted }, aborted.ConvertAll(e => e.systemErrorCode));
        }
    }

    [Fact]
    public void CallInFlightDuringASceneSwitchStillAnswers()
    {
        using (var gate = new ManualResetEventSlim())
        using (var held = new Listener(() => { gate.Wait(10000); return Tuple.Create(200, StaleMe); }))
        {
            Host.StartApp(held.EndPoint);
            Host.Overlays();
            Local.Store(JsonUtility.FromJson<API999K.MeResponseBase>(StaleMe));
            int answered = 0;

            Assert.True(GlobalQuery.Me(true, e => { }, r => answered++));
            SceneSwitcher.Switch("MenuScene");
            Host.Frames(3);
            // Three frames let the switch finish, so Bootstrap is unloaded while the first reply
            // is still held.
            Assert.Equal("Bootstrap", SceneSwitcher.LastUnloadedScene);
            gate.Set();
            Host.Until(() => answered == 1);
            Assert.True(GlobalQuery.Me(true, e => { }, r => answered++));
            Host.Until(() => answered == 2);
        }
    }
}

/*
 * Runs the game table client against the backend's table server, joining as the app does.
 * SignedInWithClub, NewTable and Enter give a signed-in owner, a club, a table and a synced
 * GambitClient. Join adds a second player as an Other socket, accepted into the club and holding
 * its own table key, whose Emit waits for each answer. Tests then emit actions from both sides and
 * run frames through Host.Until until ServerPayload, a NineKPayload, reflects them. They check
 * versions, card secrecy, reconnects, pre-actions, auto-play and table UI parts; Logged captures
 * the game's log for tests that read it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quobject.SocketIoClientDotNet.Client;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Connection = MessengingDevice.Connection;
using Engine = UnityEngine.Engine;

/// <summary>
/// The game table's own code (GambitEngine and the client it builds) against the table server
/// stand-in, joined as the program joins it: sign-in, club and table through API999K and
/// Local.Store, Sessions.Auth for the client, then frames.
/// </summary>
[Collection("backend")]
public class TableTests
{
    readonly Backend backend;
    public TableTests(Backend backend) { this.backend = backend; }

    [Fact]
    public void ClientConnectsWithItsTableKeyAndActsOnlyOnceSynced()
    {
        var club = SignedInWithClub();
        var table = NewTable(club, "ninek");
        // Auth alone gives a client that has not synced yet.
        var client = Host.Ok<GambitClient>((e, s) => Sessions.Auth(table.tableid, club.id, false, e, s));
        Assert.Equal(table.tableid, client.Info.room_id);
        // Before the first payload arrives, EmitAction refuses and returns false.
        Assert.False(client.MessengingDevice.EmitAction("sit", 0, "slot"));

        Host.Until(() => client.MessengingDevice.ServerPayload != null, 20);
        var synced = (NineKPayload)client.MessengingDevice.ServerPayload;
        Assert.Equal("sync", synced.en);
        // The server knew us by the key: a visitor, offered a seat and, as the club's owner, the start.
        Assert.Equal(Local.Cache.user.id, synced.SelfPlayer.id);
        Assert.NotNull(synced.SelfPlayer.FindAction("sit"));
        Assert.NotNull(synced.SelfPlayer.FindAction("starttable"));
        // Once synced, the same action is sent.
        Assert.True(client.MessengingDevice.EmitAction("sit", 0, "slot"));
    }

    [Fact]
    public void VisControllerPassesOnAnotherPlayersPushAndACommittedLocalChange()
    {
        var club = SignedInWithClub();
        var table = NewTable(club, "ninek");
        using (var other = Join(club, table))
        {
            var client = Enter(club, table);
            // GameScene: the agent puts the ninek prefab's visuals on the client.
            var prefab = new GameObject("NineKVis").AddComponent<NineKVisController>();
            // Registered under the prefab's name, so a load by that name finds it.
            Resources.Add("NineKVis", prefab.gameObject);
            var agent = new GameObject("GameVisAgent").AddComponent<GameVisAgent>();
            agent.ninekVis_Prefab = prefab;
            // Init puts the ninek visuals under the agent as a child, bound to this client.
            agent.Init(client);
            var vis = agent.GetComponentInChildren<NineKVisController>();
            // The visuals hold the very payload the device holds.
            Assert.Same(client.MessengingDevice.ServerPayload, vis.Current);

            PayloadRegistry.Change serverChange = null;
            NineKPayload.Change visChange = null;
            client.MessengingDevice.ServerPayloadChanged += c => serverChange = c;
            vis.Changed += c => visChange = c;
            other.Emit("sit", "slot", 2);
            Host.Until(() => visChange != null);
            // The device's change and the visuals' change carry the same new payload object.
            Assert.Same(serverChange.after, visChange.after);
            Assert.Same(visChange.after, vis.Current);
            Assert.True(visChange.after.GameStateVersion > visChange.before.GameStateVersion);
            // The other player now occupies slot 2, the slot it sat in.
            Assert.Equal(other.Id, vis.Current.gs.comp[2].id);

            // SitSlotUI: the seat is marked locally and committed; LocalChanged passes it on once.
            var raised = new List<NineKPayload>();
            vis.LocalChanged += p => raised.Add(p);
            // Marking and committing the seat, as SitSlotUI does.
            vis.Current.localChanges.sitSlot = 1;
            vis.Current.localChanges.Commit();
            Host.Frames(3);
            // Three frames pass, and LocalChanged fired exactly once with the current payload.
            Assert.Equal(new[] { vis.Current }, raised);
            Assert.False(vis.Current.localChanges.IsDirty);
        }
    }

    [Fact]
    public void SitAndBetComeBackInTheNextVersionWithOnlyOwnCardsDecrypted()
    {
        var club = SignedInWithClub();
        var table = NewTable(club, "ninek");
        using (var other = Join(club, table))
        {
            var client = Enter(club, table);
            // ServerPayload is replaced for every new version, so it is read again on each call.
            Func<NineKPayload> current = () => (NineKPayload)client.MessengingDevice.ServerPayload;
            int version = current().GameStateVersion;
            Assert.True(client.MessengingDevice.EmitAction("sit", 0, "slot", null, string.Empty));
            Host.Until(() => current().SelfSittingSlot == 0);
            Assert.Equal("sit", current().en);
            // Each accepted action moves the version by one: a sync at version v makes the sit v +
            // 1.
            Assert.Equal(version + 1, current().GameStateVersion);

            other.Emit("sit", "slot", 1);
            client.MessengingDevice.EmitAction("starttable");
            Host.Until(() => current().gs.IsGameStart);
            int[] own = current().SelfPlayer.cards;
            // Only the client's own two cards are decrypted, each a valid index from 0 to 51; the
            // other seat's cards stay null.
            Assert.Equal(2, own.Length);
            Assert.All(own, c => Assert.InRange(c, 0, 51));
            Assert.Null(current().gs.comp[1].cards);

            // Lowest seat first: my turn; bet the least offered.
            int amount, chips = current().SelfPlayer.ch;
            // FindActionHint gives the smallest bet offered and returns false when no bet is on
            // offer.
            Assert.True(current().SelfPlayer.FindActionHint("bet", "amount", out amount));
            version = current().GameStateVersion;
            client.MessengingDevice.EmitAction("bet", amount, "amount");
            Host.Until(() => current().en == "bet");
            Assert.Equal(version + 1, current().GameStateVersion);
            Assert.Equal(amount, current().SelfPlayer.bets.Last());
            // The bet is taken from the chips: the new count is the old one minus the amount.
            Assert.Equal(chips - amount, current().SelfPlayer.ch);

            // The other folds: the hand's record names the cards the client decrypted.
            other.Emit("fold");
            Host.Until(() => current().IsEnded);
            // The hand's record keeps the same cards the client decrypted.
            Assert.Equal(own, current().SelfPlayer.h.p.c);
            Assert.Null(current().gs.comp[1].cards); // a folded hand is not shown
        }
    }

    [Fact]
    public void ScreensSeeALocallyChosenSeatOthersCardsAtTheEndAndDealerOnlyRelations()
    {
        var club = SignedInWithClub();
        var table = NewTable(club, "ninek");
        using (var other = Join(club, table))
        {
            var client = Enter(club, table);
            Func<NineKPayload> current = () => (NineKPayload)client.MessengingDevice.ServerPayload;
            other.Emit("sit", "slot", 1);
            // The wait ends once the other player is a competitor.
            Host.Until(() => current().gs.IsCompetitor(other.Id));

            // SitSlotUI: the seat chosen locally counts as the self seat before the server answers.
            var standing = current();
            // Standing, the client has no self seat yet.
            Assert.Null(standing.SelfSittingSlot);
            client.MessengingDevice.EmitAction("sit", 0, "slot", null, string.Empty);
            // The seat is marked locally before the server answers, as SitSlotUI does.
            standing.localChanges.sitSlot = 0;
            Assert.Equal(0, standing.SelfSittingSlot);
            Host.Until(() => current().gs.IsCompetitor(Local.Cache.user.id));

            // The other calls my bet: once the hand is settled each side has the other's cards.
            client.MessengingDevice.EmitAction("starttable");
            Host.Until(() => current().gs.IsGameStart);
            int amount;
            Assert.True(current().SelfPlayer.FindActionHint("bet", "amount", out amount));
            client.MessengingDevice.EmitAction("bet", amount, "amount");
            Host.Until(() => current().en == "bet");
            // The other player's answer to its own call, parsed the way the client parses
            // payloads.
            var seenByOther = JsonUtility.FromJson<NineKPayload>(other.Emit("call").ToString());
            Host.Until(() => current().IsEnded);
            // At the end, the other seat's cards match the opponent hand in the client's own
            // record.
            Assert.Equal(current().SelfPlayer.h.comp.Single().c, current().gs.comp[1].cards);
            // The other player in turn sees the client's cards at slot 0.
            Assert.Equal(current().SelfPlayer.cards, seenByOther.gs.comp[0].cards);
        }

        // Pokdeng: each player settles with the dealer alone.
        var comp = JsonUtility.FromJson<NineKPayload>("{\"gs\":{\"gp\":\"pokdeng\",\"comp\":["
            + "{\"id\":\"d\",\"slot\":0,\"type\":\"dealer\",\"wl\":-10},"
            + "{\"id\":\"a\",\"slot\":1,\"type\":\"player\",\"wl\":30},"
            + "{\"id\":\"b\",\"slot\":2,\"type\":\"player\",\"wl\":-20}]}}").gs.comp;
        // A dealer's relation to a player is the player's result negated: a won 30, so the dealer
        // gets -30.
        Assert.Equal(-30f, comp[0].GetWinLossRelation(comp[1]));
        Assert.Equal(30f, comp[1].GetWinLossRelation(comp[0]));
        Assert.Equal(-20f, comp[2].GetWinLossRelation(comp[0]));
        // Two players have no relation to each other, so the result is 0.
        Assert.Equal(0f, comp[1].GetWinLossRelation(comp[2]));
    }

    [Fact]
    public void PayloadsOfAnEqualOrOlderVersionAreReceivedButNotApplied()
    {
        var club = SignedInWithClub();
        var table = NewTable(club, "ninek");
        using (var other = Join(club, table))
        {
            var device = Enter(club, table).MessengingDevice;
            // Kept to check that the held payload is not replaced.
            var held = device.ServerPayload;
            var received = new List<GambitPayload>();
            int changes = 0;
            device.ServerPayloadReceived += p => received.Add(p);
            device.ServerPayloadChanged += c => changes++;

            // gethistories changes nothing: its answer carries the version held (HistoryUI reads it as received).
            device.EmitAction("gethistories");
            Host.Until(() => received.Count == 1);
            Assert.Equal("gethistories", received[0].en);
            // The answer's version equals the held one, so the payload is received but not
            // applied.
            Assert.Equal(held.GameStateVersion, received[0].GameStateVersion);
            Assert.Same(held, device.ServerPayload);
            Assert.Equal(0, changes);

            // An answer made before the other sat is handled after the sit's push: older, not applied.
            device.EmitAction("gethistories");
            // No frame runs during the sleeps, so the history answer and the sit's push both wait
            // in the client.
            Thread.Sleep(500);
            other.Emit("sit", "slot", 0);
            Thread.Sleep(500);
            // One frame hands both on in arrival order, the sit first.
            Host.Frames(1);
            Assert.Equal(new[] { "sit", "gethistories" }, received.Skip(1).Select(p => p.en));
            Assert.Equal(1, changes);
            Assert.Same(received[1], device.ServerPayload);
            // The later history answer is older than the applied sit, so it only counts as
            // received.
            Assert.True(received[2].GameStateVersion < device.ServerPayload.GameStateVersion);
        }
    }

    [Fact]
    public void AfterTheServerDropsItsSocketTheClientReconnectsAndDropsWhatCameBeforeTheNewSync()
    {
        var club = SignedInWithClub();
        var table = NewTable(club, "ninek");
        using (var other = Join(club, table))
        {
            var device = Enter(club, table).MessengingDevice;
            var statuses = new ConcurrentQueue<string>();
            // A concurrent queue is used because the event may fire off the test thread; the
            // "likely lost" flag is recorded with each status.
            device.ConnectivityChanged += (before, after) => statuses.Enqueue(after + (device.LikelyToLost ? " likely lost" : ""));
            var received = new List<GambitPayload>();
            device.ServerPayloadReceived += p => received.Add(p);

            // With no frame run, the other's push waits in the client; then the same player opens
            // the table elsewhere with its key, and the server drops the client's socket.
            other.Emit("sit", "slot", 0);
            // Gives the other player's push time to reach the client's socket.
            Thread.Sleep(500);
            var info = device.GambitClient.Info;
            // A second connection with the same session token and user id makes the server drop
            // the client's socket.
            using (new Other(info.server_endpoint, info.session_token, Local.Cache.user.id))
            {
                // The drop is applied by the next frame, on the main thread, not by the socket's.
                Assert.False(SpinWait.SpinUntil(() => device.ConnectionStatus != Connection.Connected, 2000));
                Host.Frames(1);
                Assert.Equal(Connection.NotConnected, device.ConnectionStatus);
                // Waits for the first payload after the reconnect.
                Host.Until(() => received.Count > 0, 20);
            }
            // The statuses are recorded in order: the drop, a reconnect marked likely lost, and
            // finally Connected.
            Assert.Equal("NotConnected", statuses.First());
            Assert.Contains("Connecting likely lost", statuses);
            Assert.Equal("Connected", statuses.Last());
            Assert.False(device.LikelyToLost);
            // The waiting push was handed on after the reconnect, before the new sync: dropped.
            Assert.Equal(new[] { "sync" }, received.Select(p => p.en));
            Assert.Same(received[0], device.ServerPayload);
            // The new sync already shows the other player seated.
            Assert.True(((NineKPayload)device.ServerPayload).gs.IsCompetitor(other.Id));

            // Dropped again once connected but before a frame applies it: it reconnects all the same.
            using (new Other(info.server_endpoint, info.session_token, Local.Cache.user.id))
                Host.Until(() => device.ConnectionStatus == Connection.Connecting, 20);
            // Time for the client to connect again before the next drop.
            Thread.Sleep(1000);
            using (new Other(info.server_endpoint, info.session_token, Local.Cache.user.id))
            {
                Thread.Sleep(500);
                Host.Until(() => received.Count > 1, 20);
            }
            // After this second drop too, the client ends up connected.
            Assert.Equal(Connection.Connected, device.ConnectionStatus);
        }
    }

    [Fact]
    public void PreActionWaitsForTheTurnAndIsSentOnIt()
    {
        var club = SignedInWithClub();
        var table = NewTable(club, "ninek");
        using (var other = Join(club, table))
        {
            var client = Enter(club, table);
            Func<NineKPayload> current = () => (NineKPayload)client.MessengingDevice.ServerPayload;
            // The other player takes slot 0 and the client slot 1, so the other player acts first.
            other.Emit("sit", "slot", 0);
            client.MessengingDevice.EmitAction("sit", 1, "slot");
            Host.Until(() => current().SelfSittingSlot == 1);
            client.MessengingDevice.EmitAction("starttable");
            Host.Until(() => current().gs.IsGameStart);

            var emitted = new List<string>();
            client.PreAction.OnEmitted += a => emitted.Add(a);
            // The pre-action is set while it is not the client's turn.
            client.PreAction.Set(GambitPreAction.PreAction.FC);
            // Lowest seat first: the other's turn; the pre-action waits.
            Host.Frames(10);
            // Ten frames pass with nothing sent, and the pre-action is still set.
            Assert.Empty(emitted);
            Assert.True(client.PreAction.IsSet);

            other.Emit("check");
            Host.Until(() => current().IsEnded);
            // Sent exactly once when the turn came, then cleared.
            Assert.Equal(new[] { "check" }, emitted);
            Assert.False(client.PreAction.IsSet);
            Assert.Equal("check", current().SelfPlayer.act.name);
        }
    }

    [Fact]
    public void PokdengAutoPlayActsOnItsTurnOnlyWithMoreThanASecondLeft()
    {
        var club = SignedInWithClub();
        // The action time is 10 seconds per turn.
        var table = NewTable(club, "pokdeng", 10);
        using (var other = Join(club, table))
        {
            var client = Enter(club, table);
            Func<NineKPayload> current = () => (NineKPayload)client.MessengingDevice.ServerPayload;
            // The other sits first and deals; the player after the dealer acts first.
            other.Emit("sit", "slot", 0);
            client.MessengingDevice.EmitAction("sit", 1, "slot");
            Host.Until(() => current().SelfSittingSlot == 1);
            client.MessengingDevice.EmitAction("starttable");
            // The wait ends once it is the client's turn by the client's own timer.
            Host.Until(() => current().IsSelfTurn(client.Timer));

            // Half a second before the deadline (the clock run on, as after a long stall) it does nothing.
            var turn = current();
            // One frame steps the clock to half a second before self_deadline; for example, a
            // deadline of 110 and a time of 101 give a step of 8.5.
            Host.Frames(1, (float)(turn.self_deadline - client.Timer.current_time - 0.5));
            client.AutoPlay.IsOn = true;
            Host.Frames(5);
            // Nothing was emitted, and the payload held is still the turn's payload.
            Assert.False(client.Loading.emitting);
            Assert.Same(turn, current());

            // On resume the sync sets the clock back to the server's; with time left it plays by the cards' score.
            Engine.Pause(true);
            Engine.Pause(false);
            int[] cards = turn.SelfPlayer.cards;
            // The score is the sum of the two card scores modulo 10; for example, 7 + 8 = 15 gives
            // 5.
            int score = (CardDisplay.GetCardScore(cards[0]) + CardDisplay.GetCardScore(cards[1])) % 10;
            bool pairOrSuit = CardDisplay.GetSuit(cards[0]) == CardDisplay.GetSuit(cards[1]) || CardDisplay.GetNumber(cards[0]) == CardDisplay.GetNumber(cards[1]);
            // The client stands on 5 or more, or on 4 when the cards share a suit or a rank.
            bool stand = score >= 5 || (score == 4 && pairOrSuit);
            Host.Until(() => current().SelfPlayer.act.name != "");
            Assert.Equal(stand ? "check" : "call", current().SelfPlayer.act.name);
            // Standing keeps two cards; a call draws a third.
            Assert.Equal(stand ? 2 : 3, current().SelfPlayer.cards.Length);
        }
    }

    [Fact]
    public void StalledHandIsStimulatedOnlyOnceItsRoundTimeIsOver()
    {
        var club = SignedInWithClub();
        // A one-second action time lets the round time run out quickly.
        var table = NewTable(club, "ninek", 1);
        using (var other = Join(club, table))
        {
            var client = Enter(club, table);
            Func<NineKPayload> current = () => (NineKPayload)client.MessengingDevice.ServerPayload;
            var stimulated = new List<GambitPayload>();
            // Only the answers to "stimulate" are kept.
            client.MessengingDevice.ServerPayloadReceived += p => { if (p.en == "stimulate") stimulated.Add(p); };
            client.MessengingDevice.EmitAction("sit", 0, "slot");
            Host.Until(() => current().SelfSittingSlot == 0);
            other.Emit("sit", "slot", 1);
            client.MessengingDevice.EmitAction("starttable");
            Host.Until(() => current().gs.IsGameStart);

            // Nobody acts; once past frt the client nudges the server, which plays the overdue turns.
            Host.Until(() => current().IsEnded, 10);
            // The first nudge's answer already ends the hand.
            Assert.True(stimulated[0].IsEnded);
            // The overdue turn was played as a check.
            Assert.Equal("check", current().SelfPlayer.act.name);
        }
    }

    [Fact]
    public void MemberChangeReachesEveryMetaSubscriberWhenOneLetsGoOrLooksUpInItsCallback()
    {
        var club = SignedInWithClub();
        var table = NewTable(club, "ninek");
        // Only Auth is needed here; the meta service does not wait for a sync.
        var meta = Host.Ok<GambitClient>((e, s) => Sessions.Auth(table.tableid, club.id, false, e, s)).PlayerMetaService;
        string me = Local.Cache.user.id;
        var heard = new List<string>();
        GambitPlayerMetaService.Subscription once = null;
        // This subscriber unsubscribes itself from inside its own callback.
        once = meta.Subscribe(me, m => { if (m.display_name == "Renamed") { heard.Add("once"); once.Unsubscribe(); } });
        // This one reads the service from inside the callback and must already see the new name.
        meta.Subscribe(me, m => { if (m.display_name == "Renamed") heard.Add("lookup " + meta.Get(me).display_name); });
        meta.Subscribe(me, m => { if (m.display_name == "Renamed") heard.Add("kept"); });
        // Storing a member update is what notifies the meta service.
        Local.Store(Local.Change.UPDATE_MEMBER(club.id, new Local.State.Club.Member { id = me, display_name = "Renamed" }));
        // All three subscribers heard the change in subscription order, so an unsubscribe during
        // dispatch skipped no one.
        Assert.Equal(new[] { "once", "lookup Renamed", "kept" }, heard);
    }

    [Fact]
    public void DestroyAllClientsOfAClubLeavesTheOtherClubsClients()
    {
        var clubA = SignedInWithClub();
        // The second club is owned by the same signed-in user.
        var clubB = NewClub();
        var tableA = NewTable(clubA, "ninek");
        var tableB = NewTable(clubB, "pokdeng");
        var a = Host.Ok<GambitClient>((e, s) => Sessions.Auth(tableA.tableid, clubA.id, false, e, s));
        var b = Host.Ok<GambitClient>((e, s) => Sessions.Auth(tableB.tableid, clubB.id, false, e, s));
        var destroyed = new List<GambitClient>();
        GambitEngine.Instance.ClientDestroyed += c => destroyed.Add(c);

        GambitEngine.Instance.DestroyAllClients(clubA.id);
        // Unity's == reports the destroyed client as null, and the event passed that same client.
        Assert.True(a == null);
        Assert.Same(a, destroyed.Single());
        Assert.Null(GambitEngine.Instance.GetClient(tableA.tableid));
        Assert.Same(b, GambitEngine.Instance.GetClient(tableB.tableid));
        // The other club's client is untouched and not killed.
        Assert.False(b.IsKilled);

        // Without a club id, every remaining client is destroyed.
        GambitEngine.Instance.DestroyAllClients();
        Assert.True(b == null);
        Assert.Empty(GambitEngine.Instance.Clients);
    }

    [Fact]
    public void SocketTestToolGetsItsGetstateAnswered()
    {
        Host.Start();
        Logged(text =>
        {
            var tool = new GameObject("test_socketio").AddComponent<test_socketio>();
            tool.serverUrl = backend.EndPoint + "/socket.io/";
            // Waits for the tool's connect message in the captured log.
            Host.Until(() => text().Contains("Socket.IO connected"), 30);
            tool.sendMsg();
            const string result = "getstate result : ";
            Host.Until(() => text().Contains(result));
            // The rest of that log line after the prefix is parsed as JSON.
            string answer = text().Substring(text().IndexOf(result) + result.Length).Split('\n')[0];
            Assert.Equal("getstate", (string)JObject.Parse(answer)["payload"]["eventname"]);
        });
    }

    [Fact]
    public void ActionParametersCarryTheirValues_DevConsoleTextAndASecondInteger()
    {
        Host.Start();
        var view = new GameObject("DevAction").AddComponent<DevGameSim_DevAction>();
        view.ButtonLabel = view.gameObject.AddComponent<UnityEngine.UI.Text>();
        view.Param1 = view.gameObject.AddComponent<UnityEngine.UI.InputField>();
        view.Param1Placeholder = new GameObject("placeholder").AddComponent<UnityEngine.UI.Text>();
        object sent = null;
        var say = new DevGameSim.ServerPayload_Action { name = "say", parameters = new[] { new DevGameSim.ServerPayload_ActionParameter { name = "text", type = "string" } } };
        // The callback keeps the parameter the view passes on.
        view.Init(say, (action, param1) => sent = param1);
        view.Param1.text = "hello";
        view.OnButtonClicked();
        Assert.Equal("hello", sent);

        // Arguments come as value then name pairs, so p[1] is the second parameter, "to" with
        // value 2.
        var second = ClientPayloadHelper.Create("move", 1, "from", 2, "to").p[1];
        Assert.Equal(new object[] { "to", "integer", 2 }, new object[] { second.name, second.type, second.vali });
    }

    [Fact]
    public void TableScreenPartsStandAMissingPayloadAndShowBetsPotsChipsAndCardBacks()
    {
        var club = SignedInWithClub();
        var table = NewTable(club, "ninek");
        // Auth only; the table parts meet the client before any sync.
        var client = Host.Ok<GambitClient>((e, s) => Sessions.Auth(table.tableid, club.id, false, e, s));
        // Before the sync there is no payload: a fixed call can still be chosen, and a seat's chips run.
        client.PreAction.Set(GambitPreAction.PreAction.CALLX);
        var vis = new GameObject("NineKVis").AddComponent<NineKVisController>();
        // Initialized with the client directly, without the agent's prefab lookup.
        vis._Init(new GameObject("GameVisAgent").AddComponent<GameVisAgent>(), client);
        var chair = Part<ChairUI>(vis);
        var pots = Part<PotsUI>(vis);
        pots.pot_template = Part<PotUI>(pots);
        pots.pot_template.amount_Text = Part<Text>(pots.pot_template);
        pots.pots_content_root = Part<Image>(pots).gameObject;
        var chips = Part<ChipsUI>(chair);
        chips.box = Part<Image>(chips); chips.image = Part<Image>(chips); chips.movingChip = Part<Image>(chips);
        chips.chipsText = Part<Text>(chips); chips.pots = pots;
        var profile = Part<ProfileUI>(chair);
        profile.avatar = Part<FakeAvatar>(profile); profile.nameText = Part<Text>(profile); profile.currencyText = Part<Text>(profile);
        profile.statusText = Part<Text>(profile); profile.dim = Part<Image>(profile); profile.timer = Part<TimerUI>(profile);
        profile.timer.progressLine = Part<Image>(profile); profile.timer.progressOverlay = Part<Image>(profile);
        profile.timer.glareRoot = Part<Image>(profile).gameObject; profile.timer.glare = Part<Image>(profile);
        var dealer = Part<DealerUI>(chair);
        dealer.dealerImage = Part<Image>(dealer);
        var hints = Part<HintCardsUI>(chair);
        var backs = Enumerable.Range(0, 3).Select(i => Part<HintCardUI>(hints)).ToList();
        // Activating all parts after wiring lets their Awake find every reference set.
        foreach (var part in backs.Concat(new Component[] { chair, pots, chips, profile, profile.timer, dealer, hints })) part.gameObject.SetActive(true);
        // Three frames with no payload must log no exception.
        Assert.DoesNotContain("Exception", Logged(text => Host.Frames(3)));
        Assert.Null(vis.Current);
        Assert.True(client.PreAction.IsSet);
        // Cleared so the pre-action plays no part in the seated steps that follow.
        client.PreAction.Reset();

        // Seated, a bet chosen before any committed one shows alone.
        Host.Until(() => vis.Current != null, 20);
        client.MessengingDevice.EmitAction("sit", 0, "slot");
        Host.Until(() => vis.Current.SelfSittingSlot == 0);
        // A local bet set before any committed bet shows on its own.
        vis.Current.localChanges.bet = 20;
        Host.Frames(1);
        Assert.Equal("20", chips.chipsText.text);
        vis.Current.localChanges.bet = null;

        // A hand that b won: a's first bet, fewer pots than before, a's chips down to 900, a's backs flattened
        // by the reveal and given back their width in the next hand.
        string hand = "{\"srt\":" + ((int)client.Timer.current_time - 10) + ",\"gs\":{\"smp\":[{\"val\":90}],\"comp\":["
            + "{\"id\":\"a\",\"slot\":0,\"bets\":[50],\"ch\":900,\"ch_p\":1000,\"play\":true,\"camo\":2,\"c\":[1,2]},"
            + "{\"id\":\"b\",\"slot\":1,\"bets\":[50],\"ch\":1100,\"ch_p\":1000,\"play\":true,\"win\":true}]}}";
        var won = JsonUtility.FromJson<NineKPayload>(hand);
        // The chips show a's first bet, 50.
        chips.Show(won, won.gs.comp[0]);
        Assert.Equal("50", chips.chipsText.text);
        // Two pots first, then the hand's single pot; the second pot is hidden, not destroyed,
        // which is why inactive children are included below.
        pots.Show(JsonUtility.FromJson<NineKPayload>("{\"gs\":{\"smp\":[{\"val\":60},{\"val\":30}]}}"));
        pots.Show(won);
        Assert.Equal(new[] { true, false }, pots.pots_content_root.GetComponentsInChildren<PotUI>(true).Select(p => p.gameObject.activeSelf));
        profile.Show(won, won.gs.comp[0]);
        hints.Show(won, won.gs.comp[0]);
        Host.Frames(1);
        Assert.Equal("900", profile.currencyText.text);
        // a's first card back is flattened to zero width by the reveal.
        Assert.Equal(0f, backs[0].transform.localScale.x);
        // The same hand without b's win and a's cards stands for the next hand.
        var next = JsonUtility.FromJson<NineKPayload>(hand.Replace(",\"win\":true", "").Replace(",\"c\":[1,2]", ""));
        hints.Show(next, next.gs.comp[0]);
        Host.Frames(1);
        Assert.Equal(1f, backs[0].transform.localScale.x);
    }

    /// <summary>A part of the table prefab: a child holding T, woken (Awake) once activated.</summary>
    static T Part<T>(Component parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // Created inactive so Awake waits until the caller wires the part and activates it.
        go.SetActive(false);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    /// <summary>Runs with the game's log on; the run can read what is logged so far, and all of it is returned.</summary>
    static string Logged(Action<Func<string>> run)
    {
        var log = new StringWriter();
        // A synchronized writer, since log lines may come from socket threads.
        var writer = TextWriter.Synchronized(log);
        var console = Console.Error;
        // The logger's state and the error stream are saved so the finally block can restore both.
        bool logging = Debug.unityLogger.logEnabled;
        Console.SetError(writer);
        Debug.unityLogger.logEnabled = true;
        // The synchronized writer locks on itself, so taking the same lock keeps a read from
        // overlapping a write.
        Func<string> text = () => { lock (writer) return log.ToString(); };
        try { run(text); }
        finally { Console.SetError(console); Debug.unityLogger.logEnabled = logging; }
        return text();
    }

    // ---- setup, as the game does it

    /// <summary>Signs a new user up and in (LoginScene: the answer is stored) and creates a club (MenuScene.CreateClub).</summary>
    Local.State.Club SignedInWithClub()
    {
        // The backend endpoint is needed for the real account, club and table APIs.
        Host.StartApp(backend.EndPoint);
        Host.Overlays();
        Local.Store(SignUp("Owner"));
        return NewClub();
    }

    static Local.State.Club NewClub()
    {
        // Created with the signed-in user's token, so that user owns the club; storing the
        // response adds the club to the cache.
        var created = Host.Ok<API999K.CreateClubResponse>((e, s) => API999K.CreateClub(new API999K.CreateClubRequest(), Local.Cache.user.access_token, e, s));
        Local.Store(created);
        return created.club;
    }

    static API999K.LoginResponse SignUp(string name)
    {
        // A unique email per call, so each SignUp makes a new account.
        string email = name.ToLower() + Guid.NewGuid().ToString("N").Substring(0, 10) + "@table.test";
        string password = AccountPasswordHash.Hash("password-" + name);
        Host.Ok<API999K.SignupResponse>((e, s) => API999K.Signup(new API999K.SignupRequest { display_name = name, email = email, password = password }, e, s));
        return Host.Ok<API999K.LoginResponse>((e, s) => API999K.Login(new API999K.LoginRequest { email = email, password = password, device_id = SystemInfo.deviceUniqueIdentifier, fcm_token = FCM.FCM_Token }, e, s));
    }

    /// <summary>ClubScene.CreateRoom: the new table is stored.</summary>
    static Local.State.Club.Table NewTable(Local.State.Club club, string gameplay, float actionTime = 15)
    {
        // Four seats, blinds of 5 and 10, and a buy-in from 1000 to 2000; only the game type and
        // action time change between tests.
        var settings = new API999K.NewRoomFormData
        {
            display_name = "T", gameplay = gameplay, players_limit = 4, action_time = actionTime, blinds_small = 5, blinds_big = 10,
            buyin_min = 1000, buyin_max = 2000, duration = 3600, gamemode = "",
        };
        var created = Host.Ok<API999K.CreateClubTableResponse>((e, s) => API999K.CreateClubTable(new API999K.CreateClubTableRequest { settings = settings }, club.id, Local.Cache.user.access_token, e, s));
        Local.Store(created);
        return created.table;
    }

    /// <summary>ClubScene.EnterRoom: Sessions.Auth gives the client; it is run until its first payload (synced).</summary>
    static GambitClient Enter(Local.State.Club club, Local.State.Club.Table table)
    {
        // The table's own gps_restricted setting is passed, as the club scene passes it.
        var client = Host.Ok<GambitClient>((e, s) => Sessions.Auth(table.tableid, club.id, table.settings.gps_restricted, e, s));
        // Waits up to 20 for the first payload, the sync.
        Host.Until(() => client.MessengingDevice.ServerPayload != null, 20);
        return client;
    }

    /// <summary>A second user on another device: signs up, asks to join, is accepted by the owner (ClubScene.AcceptOrReject) and opens the table.</summary>
    Other Join(Local.State.Club club, Local.State.Club.Table table)
    {
        var me = SignUp("Other").me;
        string id = me.id, token = me.access_token;
        // The other user asks to join by the club's alt_id with its own token.
        Host.Ok<API999K.RequestJoinClubResponse>((e, s) => API999K.RequestJoinClub(new API999K.RequestJoinClubRequest(), club.alt_id, token, e, s));
        // The owner accepts with the owner's token, and the response is stored in the owner's
        // cache.
        Local.Store(Host.Ok<API999K.RespondJoinClubResponse>((e, s) => API999K.RespondJoinClub(new API999K.RespondJoinClubRequest { user_request_id = id, isAccept = true }, club.id, Local.Cache.user.access_token, e, s)));
        // The other user's table auth gives the table's address and that user's own key.
        var auth = Host.Ok<API999K.AuthClubTableResponse>((e, s) => API999K.AuthClubTable(new API999K.AuthClubTableRequest(), club.id, table.tableid, token, e, s)).table_auth;
        return new Other(auth.tableaddress.ToString(), auth.tablekey, id);
    }

    /// <summary>
    /// Another player's device: a plain socket.io client (no engine) that sends actions in the
    /// client envelope with its own table key and waits for each answer.
    /// </summary>
    sealed class Other : IDisposable
    {
        public readonly string Id;
        readonly string key;
        /// <summary>
        /// Used from the test thread; its events and acks arrive on the library's threads.
        /// </summary>
        readonly Socket socket;

        public Other(string endpoint, string key, string id)
        {
            Id = id;
            this.key = key;
            var connected = new ManualResetEventSlim();
            // A connect that hangs (it happens with this client library) is retried by its own timeout.
            var options = new IO.Options { ForceNew = true, Timeout = 2000, Transports = Quobject.Collections.Immutable.ImmutableList.Create<string>("websocket") };
            // The table key header is how the server identifies this player.
            options.ExtraHeaders = new Dictionary<string, string> { { "tablekey", key } };
            socket = IO.Socket(endpoint, options);
            socket.On(Socket.EVENT_CONNECT, () => connected.Set());
            // Waits up to 15 seconds for the connection.
            Assert.True(connected.Wait(15000), "other player's socket did not connect");
        }

        /// <summary>Sends the action (with one integer parameter if named) and returns the answered payload.</summary>
        public JObject Emit(string action, string param = null, int value = 0)
        {
            // The parameter follows the client envelope: a name, the type "integer", the value in
            // vali and an empty vals.
            var p = param == null ? new object[0] : new object[] { new { name = param, type = "integer", vali = value, vals = "" } };
            // The envelope carries the key in h.t and the action with its parameters in p.
            string message = JsonConvert.SerializeObject(new { h = new { t = key }, s = new { }, p = new { name = action, p } });
            string answer = null;
            var done = new ManualResetEventSlim();
            // The answer comes back through the ack and is handed to the waiting test thread.
            socket.Emit(action, new AckImpl(a => { answer = a.ToString(); done.Set(); }), message);
            Assert.True(done.Wait(5000), "no answer to " + action);
            var payload = (JObject)JObject.Parse(answer)["p"];
            // Every answer is checked for error code 0 before it is returned.
            Assert.Equal(0, (int)payload["e"]["code"]);
            return payload;
        }

        public void Dispose() { socket.Disconnect(); }
    }
}

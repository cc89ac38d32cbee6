using System.Linq;
using UnityEngine;

/// <summary>
/// Base for game visuals: subscribes to payload events, shows table-closed, server-lost and
/// server-error dialogs, and calls Kill on the client from them.
/// </summary>
public abstract class GambitVisualController : MonoBehaviour
{
    private GameVisAgent gameVisAgent;
    private AppDialog _tableExpiredDialog;
    private AppDialog _serverLostDialog;
    private AppDialog _serverErrorDialog;

    public GambitClient GambitClient { get; private set; }

    /// <summary>
    /// Events are hooked before Init, so payloads arriving during Init already reach the handlers.
    /// </summary>
    public void _Init(GameVisAgent gameVisAgent, GambitClient gambitClient)
    {
        this.gameVisAgent = gameVisAgent;
        this.GambitClient = gambitClient;
        this.GambitClient.MessengingDevice.ServerPayloadChanged += _ServerPayloadChanged;//request from server
        this.GambitClient.MessengingDevice.ServerPayloadReceived += _ServerPayloadReceived;//request from server
        Init();
    }

    /// <summary>
    /// Runs from OnDestroy as well, so every step must tolerate a second call; the dialogs are
    /// closed last so their callbacks are not left pointing at a torn-down view.
    /// </summary>
    public void _UnInit()
    {
        UnInit(); //Clear the visual (leave and visual data sync not yet happen)

        // Unsubscribing is skipped once the client is killed, since its messaging device may
        // already be gone.
        if (!GambitClient.IsKilled)
        {
            this.GambitClient.MessengingDevice.ServerPayloadReceived -= _ServerPayloadReceived;
            this.GambitClient.MessengingDevice.ServerPayloadChanged -= _ServerPayloadChanged;
        }

        if (_tableExpiredDialog != null)
            _tableExpiredDialog.Close();
        if (_serverLostDialog != null)
            _serverLostDialog.Close();
        if (_serverErrorDialog != null)
            _serverErrorDialog.Close();
    }

    private void OnDestroy()
    {
        _UnInit();
    }

    public void Quit(bool keepClient = false, bool signalLeave = true)
    {
        // The agent is killed before "leave" is sent; keepClient true keeps the connection and
        // sends nothing.
        gameVisAgent.Kill(keepClient);

        if (!keepClient && signalLeave) //Gameplay instance still hanging but client quit with a loading haunting from GoToLobby() function
            GambitClient.MessengingDevice.EmitAction("leave");
    }

    public void DisbandTable() { GambitClient.MessengingDevice.EmitAction("disbandtable"); }
    public void Stand() { GambitClient.MessengingDevice.EmitAction("stand"); }
    /// <summary>
    /// Integer parameter sent as "topup_amount"; the helper types it "integer".
    /// </summary>
    public void Topup(int value) { GambitClient.MessengingDevice.EmitAction("topup", value, "topup_amount"); }
    /// <summary>
    /// The string key goes in the first slot, so the helper sends it typed "string" as "lastkey".
    /// </summary>
    public void GetHistories(string encodedLastkey) { GambitClient.MessengingDevice.EmitAction("gethistories", encodedLastkey, "lastkey"); }

    //Respond from the server to client
    //payload revision has changed, (e.g. holecards, board cards, pots, etc)
    //displays data and action buttons according to the payload
    private void _ServerPayloadChanged(PayloadRegistry.Change change)
    {
        if (GambitClient.IsKilled) //object is destroyied and countdown to do the deinitialize
            return;

        // The dialog null check stops a second dialog when more expired payloads arrive; the
        // change is not passed on while the table is closing.
        if (change.after.tbex && _tableExpiredDialog == null) //First droppped via SERVER sync, but the deinit still waiting for the last sediment of the data
        {
            string text = LocalizationService.Get("gameplay_table_closed", "Table is closed");
            // Kill runs only after the player confirms, so the view remains until then.
            _tableExpiredDialog = AppDialog.Ok(text, (result) => { _tableExpiredDialog = null; GambitClient.Kill(); }); //Second drop
            return;
        }

        ServerPayloadChanged(change);
    }


    //Respond from the server to client
    //serialized json payload has been received
    //displays data and action buttons according to the payload
    private void _ServerPayloadReceived(GambitPayload payload)
    {
        if (GambitClient.IsKilled)
            return;

        // A code of 0 is treated as no error even when e is present.
        if (payload.e != null && payload.e.code != 0)
        {
            if (payload.e.verbose)
            {
                int code = payload.e.code;
                // A newer verbose error replaces any open error dialog, so only the latest one is
                // shown.
                if (_serverErrorDialog != null) //unlisten previous dialog if exist
                {
                    _serverErrorDialog.Close();
                    _serverErrorDialog = null;
                }

                string key = "gameplay_error_" + code;
                // Codes with no localized text fall back to the generic message, which receives
                // the code through the "code" placeholder.
                if (!LocalizationService.Exist(key))
                    key = "gameplay_error_generic";

                string text = LocalizationService.Get(key, "There is a problem with the server, please try again. (Error Code: " + code + ")", "code", code.ToString());
                // A fatal verbose error closes the client only after confirmation, and the payload
                // is still handed to subclasses now.
                _serverErrorDialog = AppDialog.Ok(text, (result) => { _serverErrorDialog = null; if (payload.e.fatal) GambitClient.Kill(); }); //object will be destroy if code is fatal
            }
            else if (payload.e.fatal)
            {
                // A silent fatal error closes the client at once and the payload is not passed on.
                GambitClient.Kill();
                return;
            }
        }

        ServerPayloadReceived(payload);
    }

    private void Update()
    {
        if (GambitClient.IsKilled)
            return;

        // Any of the three give-up conditions counts as server lost; OnUpdate is skipped while it
        // holds.
        bool isTooLong = GambitClient.Loading.IsTooLong || GambitClient.MessengingDevice.TooManyRetries || GambitClient.Stimulator.TooManyAttempts;

        if (isTooLong)
        {
            if (_serverLostDialog == null)
            {
                string text = LocalizationService.Get("gamescene_serverlost", "Server lost");
                _serverLostDialog = AppDialog.Ok(text, (result) => { _serverLostDialog = null; GambitClient.Kill(); });
            }
            return;
        }
        else
        {
            OnUpdate();
        }
    }

    protected virtual void ServerPayloadChanged(PayloadRegistry.Change change) { }
    protected virtual void ServerPayloadReceived(GambitPayload payload) { }

    protected abstract void OnUpdate();
    protected abstract void Init();
    protected abstract void UnInit();
}

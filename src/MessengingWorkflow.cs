/*
 * Sits between a GambitClient and its messaging device, turning JSON envelopes into payloads and
 * back. Init must be called once, after Awake, with the concrete server payload type. It fixes the
 * envelope type, derives the decryption key, and subscribes to "pushstate" and to connectivity
 * changes. Incoming JSON, whether pushed or returned as a reply to an emit, is parsed, gated on
 * sync, used to update the timer, injected with client, self id and key, raised on
 * ServerPayloadReceived, then version-checked and saved into the PayloadRegistry, which raises
 * ServerPayloadChanged. Outgoing, Emit wraps a ClientPayload in a header of version, platform,
 * session token and GPS position and sends it under its name. Until the server sends a "sync"
 * payload, server payloads are dropped and actions other than "sync" are refused.
 */
using System;
using UnityEngine;
using static API999K;

public class MessengingWorkflow : MonoBehaviour
{
    #region private

    private GambitClient _client;

    private bool _isDisposed;

    /// <summary>
    /// Of the three fields only p carries data, and the type argument decides which payload class p
    /// is read into.
    /// </summary>
    [Serializable]
    private class GambitProtocolMessageServer<TServerPayload> : IGambitPayloadMessage where TServerPayload: GambitPayload
    {
        public GambitProtocolHeaderServer h;
        public GambitProtocolSignature s;
        public TServerPayload p;

        public GambitPayload GambitPayload
        {
            get { return this.p; }
        }
    }

    /// <summary>
    /// The header fields are filled by _Emit, and the signature is sent as an empty object.
    /// </summary>
    [Serializable]
    private class GambitProtocolMessageClient<TClientPayload> where TClientPayload : ClientPayload
    {
        public GambitProtocolHeaderClient h;
        public GambitProtocolSignature s;
        public TClientPayload p;
    }

    [Serializable]
    private class GambitProtocolHeaderServer
    {

    }

    [Serializable]
    private class GambitProtocolHeaderClient
    {
        public string ver;
        public string pf;
        public string t;
        public float lat;
        public float lon;
    }

    [Serializable]
    private class GambitProtocolSignature
    {
    }

    private interface IGambitPayloadMessage
    {
        GambitPayload GambitPayload { get; }
    }

    /// <summary>
    /// Set only by Init; a non-null value means the workflow is already initialized.
    /// </summary>
    private Type _serverMessageType;

    PayloadRegistry _payloadRegistry;

    #region _InAndOut
    private void _InitWorkflowIn()
    {
        // The key must exist before payloads arrive, because each one injects it into its self
        // player.
        _decryptionKey = _client.Info.GenerateDecryptionKey();

        _client.MessengingDevice.Core.On("pushstate", OnServerMessageReceivedRaw);
    }

    private void _UnInitWorkflowIn()
    {
        _decryptionKey = null;
    }

    /// <summary>
    /// A parse error is logged and the follow-up call with null returns at once, so that message is
    /// dropped. Exceptions thrown further along, including by ServerPayloadReceived subscribers,
    /// are caught here as well.
    /// </summary>
    private void OnServerMessageReceivedRaw(string raw)
    {
        try
        {
            // The cast holds because _serverMessageType is always a GambitProtocolMessageServer,
            // which implements IGambitPayloadMessage.
            IGambitPayloadMessage serverMessage = (IGambitPayloadMessage)UnityEngine.JsonUtility.FromJson(raw, _serverMessageType);
            this.OnServerPayloadReceived(serverMessage.GambitPayload, raw);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            this.OnServerPayloadReceived(null, null);
        }
    }

    /// <summary>
    /// Payloads that arrive after OnDestroy are ignored through _isDisposed.
    /// </summary>
    private void OnServerPayloadReceived(GambitPayload newServerPayload, string raw)
    {
        if (newServerPayload == null || _isDisposed)
        {
            return;
        }

        #region sync
        // A server "sync" payload opens the gate for itself and for everything that follows, until
        // the connection drops.
        if (newServerPayload.en == "sync")
        {
            _hasSynced = true;
        }

        if (!_hasSynced)
        {
            Debug.LogWarning("client have not yet emitted 'synced', reject any server payload\n" + raw);
            return;
        }

        // Any accepted payload ends the pending-emit and loading state set by _Emit and by a
        // disconnect.
        _client.Loading.emitting = false;
        _client.Loading.showLoading = false;

        // current_time is reset only for the first payload, on a version change, or on sync. For
        // example, a second payload at version 7 while 7 is stored keeps the existing
        // current_time. Round start and finish times are always copied.
        if (_payloadRegistry.CurrentPayload == null
            || _payloadRegistry.CurrentPayload.GameStateVersion != newServerPayload.GameStateVersion
            || newServerPayload.en == "sync")
        {
            _client.Timer.current_time = newServerPayload.ct;
        }


        _client.Timer.start_round_time = newServerPayload.srt;
        _client.Timer.finish_round_time = newServerPayload.frt;

        newServerPayload.InjectClient(_client);
        newServerPayload.InjectSelfPlayerID(Local.Cache.user.id);
        if (newServerPayload.SelfPlayerBase != null)
        {
            newServerPayload.SelfPlayerBase.InjectDecryptionKey(this._decryptionKey);
        }

        // Subscribers are told before the version check, so they also receive payloads that
        // IsValid then rejects and that never reach ServerPayloadChanged.
        if (ServerPayloadReceived != null)
        {
            ServerPayloadReceived(newServerPayload);
        }

        if (!_payloadRegistry.IsValid(newServerPayload, raw))
        {
            return;
        }

        _payloadRegistry.Save(newServerPayload, raw);
        #endregion
    }
    #endregion


    #region Out


    private void _InitWorkflowOut()
    {
        _clientVersion = App.VERSION.ToString();
        _clientPlatform = Application.platform.ToString().ToLower();
    }

    private void _UnInitWorkflowOut()
    {
        _clientVersion = null;
        _clientPlatform = null;
    }

    private bool _Emit(ClientPayload clientPayload)
    {
        // lastEmitTime marks the first emit since the last accepted server payload; later emits
        // leave it unchanged until a payload clears emitting.
        if (!_client.Loading.emitting)
        {
            _client.Loading.lastEmitTime = Epoch.CurrentMilliSec();
            _client.Loading.emitting = true;
        }

        if (!_hasSynced)
        {
            if (clientPayload.name != "sync")
            {
                Debug.LogWarning("reject action '" + clientPayload.name + "' because client has not emitted 'sync' yet");
                return false;
            }
        }

        var header = new GambitProtocolHeaderClient
        {
            ver = _clientVersion,
            pf = _clientPlatform,
            t = _client.Info.session_token,
            lat = GPS.Instance.Latitude,
            lon = GPS.Instance.Longitude
        };

        var message = new GambitProtocolMessageClient<ClientPayload>
        {
            h = header,
            p = clientPayload,
            s = new GambitProtocolSignature { }
        };

        string json = JsonUtility.ToJson(message);

        // The reply to this emit goes through the same raw handler as pushed "pushstate" messages.
        _client.MessengingDevice.Core.Emit(clientPayload.name, json, this.OnServerMessageReceivedRaw);
        return true;
    }


    #endregion

    #endregion

    public GambitPayload ServerPayload
    {
        get
        {
            return _payloadRegistry.CurrentPayload;
        }
    }

    /// <summary>
    /// Forwards to the registry, so subscribing works only between Awake, which creates it, and
    /// OnDestroy, which clears it.
    /// </summary>
    public event PayloadRegistry.PayloadChangedDelegate ServerPayloadChanged
    {
        add
        {
            _payloadRegistry.ServerPayloadChanged += value;
        }

        remove
        {
            _payloadRegistry.ServerPayloadChanged -= value;
        }
    }

    public event Action<GambitPayload> ServerPayloadReceived;

    /// <summary>
    /// Returns false both when an action is refused before sync and when building or sending it
    /// throws.
    /// </summary>
    public bool Emit(ClientPayload clientPayload)
    {
        try
        {
            return this._Emit(clientPayload);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            return false;
        }
    }

    #region Mono
    void Awake()
    {
        _client = this.GetComponent<GambitClient>();

        _payloadRegistry = new PayloadRegistry();
    }

    /// <summary>
    /// A second call throws InvalidOperationException because the envelope type is already set.
    /// </summary>
    public void Init<TServerPayload>() where TServerPayload : GambitPayload
    {
        if (_serverMessageType != null)
        {
            throw new InvalidOperationException();
        }

        _serverMessageType = typeof(GambitProtocolMessageServer<TServerPayload>);
        _InitWorkflowIn();
        _InitWorkflowOut();

        _InitAutomateWorkflow();
    }

    /// <summary>
    /// Undoes Init in reverse order, and setting _isDisposed makes any later server message a
    /// no-op.
    /// </summary>
    void OnDestroy()
    {
        _UnInitAutomateWorkflow();
        _UnInitWorkflowOut();
        _UnInitWorkflowIn();
        _serverMessageType = null;
        _payloadRegistry = null;

        _client = null;
        _isDisposed = true;
    }
    #endregion

    #region automate
    /// <summary>
    /// pauseStatus is false when the application resumes.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (!pauseStatus) // resume
        {
            this.ApplicationResumed();
        }
    }

    private void _InitAutomateWorkflow()
    {
        _client.MessengingDevice.ConnectivityChanged += _client_OnConnectivityChanged;
    }

    private void _UnInitAutomateWorkflow()
    {
        _client.MessengingDevice.ConnectivityChanged -= _client_OnConnectivityChanged;
    }

    /// <summary>
    /// Connecting sends "sync". Disconnecting closes the gate and shows loading until the next
    /// accepted payload.
    /// </summary>
    private void _client_OnConnectivityChanged(MessengingDevice.Connection before, MessengingDevice.Connection after)
    {
        if (after == MessengingDevice.Connection.Connected)
        {
            _client.MessengingDevice.EmitAction("sync");
        }
        else if (after == MessengingDevice.Connection.NotConnected)
        {
            _hasSynced = false;
            _client.Loading.showLoading = true;
        }
    }

    /// <summary>
    /// The stored payload is re-broadcast first, so new listeners draw at once, and then "sync" is
    /// requested if the connection is up.
    /// </summary>
    public void EnterVisualization()
    {
        _payloadRegistry.Broadcast();
        if (_client.MessengingDevice.ConnectionStatus == MessengingDevice.Connection.Connected)
        {
            _client.MessengingDevice.EmitAction("sync");
        }
    }

    void ApplicationResumed()
    {
        _payloadRegistry.Broadcast();
        if (_client.MessengingDevice.ConnectionStatus == MessengingDevice.Connection.Connected)
        {
            _client.MessengingDevice.EmitAction("sync");
        }
    }
    #endregion

    #region sync
    /// <summary>
    /// Becomes true only when a server payload named "sync" arrives, and is cleared on disconnect.
    /// </summary>
    bool _hasSynced = false;
    #endregion

    #region game state versioning

    private byte[] _decryptionKey;
    #endregion

    #region localInfo
    private string _clientVersion;
    private string _clientPlatform;
    #endregion
}

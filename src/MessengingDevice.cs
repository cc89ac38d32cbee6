using System;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// The MessengingDevice communicates with the GameStm (gambit server) in real-time to send a request with an actions (e.g. EmitAction("action_name", param1, "param1_name", param2, "param2_name")) and then received an updated game data (e.g. payload)
/// -- "Payload" is the padded container of the latest current game states. Successfully fetch and apply the last revision of Payload is the first step before anything with the server-client data interface that expect to works (e.g. Gameplay, Lobby, etc.) 
/// -- The restriction of the transmission data size: no more than 65kb. Known as "CE"(Capacity Exceeded) error
/// </summary>
public class MessengingDevice : MonoBehaviour
{
    #region COMMON API METHOD
    /// <summary>
    /// A standard request via real-time connection to the GameSTM 
    /// EmitAction("action_name", param1, "param1_name", param2, "param2_name")
    /// </summary>
    public bool EmitAction(string actionName, object param1 = null, string param1_name = "", object param2 = null, string param2_name = "")
    {
        return Workflow.Emit(ClientPayloadHelper.Create(actionName, param1, param1_name, param2, param2_name));
    }
    #endregion
    public GambitClient GambitClient { get; private set; }
    public MessengingDeviceCore Core { get; private set; } //handle connection and handler connection via SocketIo
    public MessengingWorkflow Workflow { get; private set; } //handle the server response payload in JSON format, interpret the data throughtout to every game visuals.
    public bool LikelyToLost { get { return Core.LikelyToLost; } }
    public bool TooManyRetries { get { return Core.TooManyRetries; } }
    public Connection ConnectionStatus { get { return Core.ConnectionStatus; } }

    public enum Connection { None, NotConnected, Connecting, Connected }

    /// <summary>
    /// Forwards to the connection, so handlers run on the main thread from Update, not on socket
    /// threads.
    /// </summary>
    public event ConnectivityChangedDelegate ConnectivityChanged { add { Core.ConnectivityChanged += value; } remove { Core.ConnectivityChanged -= value; } }
    public delegate void ConnectivityChangedDelegate(Connection before, Connection after);

    public GambitPayload ServerPayload { get { return Workflow.ServerPayload; } }

    public event PayloadRegistry.PayloadChangedDelegate ServerPayloadChanged { add { Workflow.ServerPayloadChanged += value; } remove { Workflow.ServerPayloadChanged -= value; } }
    public event Action<GambitPayload> ServerPayloadReceived { add { Workflow.ServerPayloadReceived += value; } remove { Workflow.ServerPayloadReceived -= value; } }
    /// <summary>
    /// Core is built before Workflow; both come from Awake, so the event wrappers must not be used
    /// before Awake has run.
    /// </summary>
    private void Awake()
    {
        GambitClient = GetComponent<GambitClient>();

        Core = new MessengingDeviceCore(this);
        Workflow = gameObject.AddComponent<MessengingWorkflow>();
    }
    public void Init<TServerPayload>() where TServerPayload : GambitPayload { Workflow.Init<TServerPayload>(); }
    private void OnDestroy()
    {
        Core.Dispose();
    }
    private void Update()
    {
        Core.Update();
    }
}

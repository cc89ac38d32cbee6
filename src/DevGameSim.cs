/*
 * A developer screen that connects to a Socket.IO server over the websocket transport, shows the
 * last state message the server sent, and builds one button row for each action listed in it.
 * ConnectServer opens the socket and registers handlers, and on connect GetState asks for the
 * first state. Server pushes and the acknowledgement replies to GetState and DoAction all land in
 * tempLastServerStateJson. Update, once per frame, brings the panels in line with socketState and
 * turns any pending JSON into currentServerState and fresh action rows. Choosing an action clears
 * the rows and emits it, and the reply rebuilds them.
 */
using UnityEngine;
using UnityEngine.UI;
using Quobject.SocketIoClientDotNet.Client;
using Newtonsoft.Json;

public class DevGameSim : MonoBehaviour
{
  /// <summary>
  /// Written by ConnectServer, the socket handlers and DisconnectServer, and read only by Update.
  /// </summary>
  enum SocketState
  {
    NotConnected,
    Connecting,
    Connected
  }

  /// <summary>
  /// The panel layout last applied, so Update reapplies a layout only when socketState has moved
  /// away from it.
  /// </summary>
  enum UIState
  {
    NotConnected,
    Connecting,
    Connected
  }

  /// <summary>
  /// JsonUtility fills these fields by matching JSON keys to field names.
  /// </summary>
  [System.Serializable]
  class ServerPayload
  {
    public string eventname;
    /// <summary>
    /// Each element becomes one row in UpdateActionsUI, stacked in array order.
    /// </summary>
    public ServerPayload_Action[] actions;
    public ServerPayload_GameState gamestate;
  }

  [System.Serializable]
  class ServerPayload_GameState
  {
    public int version;
    public object state;
  }

  /// <summary>
  /// Public because DevGameSim_DevAction takes it in its delegate and reads its parameters.
  /// </summary>
  [System.Serializable]
  public class ServerPayload_Action
  {
    public string name;
    public ServerPayload_ActionParameter[] parameters;
  }

  /// <summary>
  /// Rows and DoAction use only the first parameter of an action, and a type of "integer" switches
  /// the row to integer input.
  /// </summary>
  [System.Serializable]
  public class ServerPayload_ActionParameter
  {
    public string name;
    public string type;
  }

  [System.Serializable]
  public class ClientPayload
  {
    public string name;
    public ClientPayload_ActionParameter[] parameters;
  }

  [System.Serializable]
  public class ClientPayload_ActionParameter
  {
    public string name;
    public string type;
    /// <summary>
    /// Set only when the chosen value arrives as an int; otherwise it stays 0.
    /// </summary>
    public int value_integer;
  }

  [System.Serializable]
  class GambitProtocolMessageServer
  {
    public GambitProtocolHeaderServer header;
    public GambitProtocolSignature signature;
  }

  [System.Serializable]
  class GambitProtocolMessageClient
  {
    public GambitProtocolHeaderClient header;
    public GambitProtocolSignature signature;
  }

  /// <summary>
  /// Adds a typed payload to the header and signature of the base message, which is the shape
  /// Update parses server JSON into.
  /// </summary>
  [System.Serializable]
  class GambitProtocolMessageServer<TPayload> : GambitProtocolMessageServer
  {
    public TPayload payload;
  }

  [System.Serializable]
  class GambitProtocolMessageClient<TPayload> : GambitProtocolMessageClient
  {
    public TPayload payload;
  }

  [System.Serializable]
  class GambitProtocolHeaderServer
  {
  }

  [System.Serializable]
  class GambitProtocolHeaderClient
  {
    /// <summary>
    /// Only GetState fills this header; DoAction sends its message with no header set.
    /// </summary>
    public string deviceid;
    public string token;
  }

  [System.Serializable]
  class GambitProtocolSignature
  {
  }

  SocketState socketState = SocketState.NotConnected;
  UIState uiState = UIState.NotConnected;
  /// <summary>
  /// Handoff slot: socket handlers overwrite it and Update takes it. If two messages arrive within
  /// one frame, only the later one is shown.
  /// </summary>
  string tempLastServerStateJson = null;
  /// <summary>
  /// The last parsed server message, which UpdateActionsUI reads to build the rows.
  /// </summary>
  GambitProtocolMessageServer<ServerPayload> currentServerState = null;
  string deviceUniqueId;

  public GameObject serverConnectionPanel;
  public GameObject serverStatusPanel;
  public GameObject devActionsPanel;
  public DevGameSim_DevAction devActionPrefab;

  public Text serverStatus;
  public Text lastServerState;
  public InputField serverAddress;
  public Button serverConnect;

  Socket socket;
  const string SERVER_PUSH_STATE_EVENT = "pushstate";
  const string CLIENT_GET_STATE_EVENT = "getstate";

  void Start()
  {
    // Read once and later sent in the getstate header.
    deviceUniqueId = SystemInfo.deviceUniqueIdentifier;
    UpdateNotConnectedUI();
    // Restores the address that ConnectServer saved under this key, so the last server typed is
    // prefilled.
    serverAddress.text = PlayerPrefs.GetString("DevGameSim_ServerAddress");
  }
	
  void Update()
  {
    // Each branch fires only when the socket state differs from the applied layout, so panel
    // changes happen once per transition and not on every frame.
    if (uiState != UIState.Connected &&
      socketState == SocketState.Connected)
    {
      UpdateConnectedUI();
      uiState = UIState.Connected;
    }
    else if (uiState != UIState.Connecting &&
      socketState == SocketState.Connecting)
    {
      UpdateConnectingUI();
      uiState = UIState.Connecting;
    }
    else if (uiState != UIState.NotConnected &&
      socketState == SocketState.NotConnected)
    {
      UpdateNotConnectedUI();
      uiState = UIState.NotConnected;
    }

    // Taken and cleared in one step, so a message arriving meanwhile waits for the next frame.
    string serverStateJson = System.Threading.Interlocked.Exchange(ref tempLastServerStateJson, null);
    if (serverStateJson != null)
    {
      // The raw JSON stays visible even if parsing or the row rebuild fails.
      lastServerState.text = serverStateJson;
      currentServerState = JsonUtility.FromJson<GambitProtocolMessageServer<ServerPayload>>(serverStateJson);
      UpdateActionsUI();
    }
  }

  void OnDestroy()
  {
    // Closes the socket when the scene is left, so its handlers stop writing to this object.
    DisconnectServer();
  }
	
  public void ButtonClicked_Back()
  {
    SceneSwitcher.Switch<DevMenuScene>();
  }

  void UpdateConnectedUI()
  {
    serverConnectionPanel.SetActive(false);
    serverStatusPanel.SetActive(true);
    devActionsPanel.SetActive(true);
    serverStatus.text = serverAddress.text;
  }

  void UpdateConnectingUI()
  {
    serverConnectionPanel.SetActive(true);
    serverStatusPanel.SetActive(false);
    devActionsPanel.SetActive(false);
    // Locking the address and button while connecting keeps a second ConnectServer from starting
    // over the first.
    serverAddress.interactable = false;
    serverConnect.interactable = false;
  }

  void UpdateNotConnectedUI()
  {
    serverConnectionPanel.SetActive(true);
    serverStatusPanel.SetActive(false);
    devActionsPanel.SetActive(false);
    serverAddress.interactable = true;
    serverConnect.interactable = true;
  }

  void UpdateActionsUI()
  {
    // Destroy takes effect at the end of the frame, so childCount stays fixed during the loop and
    // every old row is reached, while the new rows below are already parented.
    for (int index = 0; index < devActionsPanel.transform.childCount; index++)
    {
      Destroy(devActionsPanel.transform.GetChild(index).gameObject);
    }
    for (int i = 0; i < currentServerState.payload.actions.Length; i++)
    {
      var devActionView = Instantiate(devActionPrefab);
      devActionView.transform.SetParent(devActionsPanel.transform, false);
      // Rows move down 100 units per index, so for example row i = 2 sits 200 units below the
      // first.
      devActionView.transform.Translate(0f, -100 * i, 0f);
      // The callback clears all rows before sending, so no second action can be sent until the
      // reply arrives and Update rebuilds the rows.
      devActionView.Init(currentServerState.payload.actions[i], (ServerPayload_Action devAction, object param1) => {
        
        for (int index = 0; index < devActionsPanel.transform.childCount; index++)
        {
          Destroy(devActionsPanel.transform.GetChild(index).gameObject);
        }
                
        Debug.Log("take action = " + devAction.name);
        if (param1 != null)
        {
          Debug.Log("param 1 type = " + param1.GetType() + " value = " + param1.ToString());
        }
        DoAction(devAction, param1);
      });
    }
  }

  public void ConnectServer()
  {
    Debug.Log("connecting to " + serverAddress.text);
    // Set before the socket is built, so Update shows the connecting layout, and the catch below
    // returns it to NotConnected if IO.Socket throws.
    socketState = SocketState.Connecting;

    // Saved before the attempt, so an address that fails to connect is still restored next time.
    PlayerPrefs.SetString("DevGameSim_ServerAddress", serverAddress.text);
    try
    {
      var options = new IO.Options();
      options.Timeout = 3000;
      // Limits the transports to websocket alone.
      options.Transports = Quobject.Collections.Immutable.ImmutableList.Create<string>("websocket");
      socket = IO.Socket(serverAddress.text, options);
    }
    catch
    {
      socketState = SocketState.NotConnected;
      return;
    }
      
    socket.On(Socket.EVENT_CONNECT, () =>
    {
      Debug.Log("Socket.IO EVENT_CONNECT");
      socketState = SocketState.Connected;
      // Asks for state as soon as the connection opens, so the first rows appear without waiting
      // for a push.
      GetState();
    });
      
    socket.On(Socket.EVENT_CONNECT_ERROR, () =>
    {
      Debug.Log("Socket.IO EVENT_CONNECT_ERROR");
      // Errors and disconnects all go through DisconnectServer, which drops the socket and returns
      // the state to NotConnected, so Update reopens the connection panel.
      DisconnectServer();
    });
      
    socket.On(Socket.EVENT_ERROR, () =>
    {
      Debug.Log("Socket.IO EVENT_ERROR");
      DisconnectServer();
    });
      
    socket.On(Socket.EVENT_DISCONNECT, () =>
    {
      Debug.Log("Socket.IO EVENT_DISCONNECT");
      DisconnectServer();
    });

    socket.On(SERVER_PUSH_STATE_EVENT, (obj) =>
    {
      Debug.Log("pushstate received " + obj);
      // Stores only the text, and Update parses it on the next frame.
      tempLastServerStateJson = obj.ToString();
    });
  }

  /// <summary>
  /// Copies the name and type of the action's first declared parameter and, when param1 is an int,
  /// its value. For example, an action whose one parameter is "integer" with param1 = 5 sends
  /// parameters[0] = { that name, "integer", 5 }. The message is emitted under an event named after
  /// the action, and the acknowledgement replaces the shown state.
  /// </summary>
  public void DoAction(ServerPayload_Action devAction, object param1)
  {
    var actionMessage = new GambitProtocolMessageClient<ClientPayload>();
    actionMessage.payload = new ClientPayload();
    actionMessage.payload.name = devAction.name;
    if (devAction.parameters != null && devAction.parameters.Length >= 1 && param1 != null)
    {
        actionMessage.payload.parameters = new ClientPayload_ActionParameter[1];
        actionMessage.payload.parameters[0] = new ClientPayload_ActionParameter();
        actionMessage.payload.parameters[0].name = devAction.parameters[0].name;
        actionMessage.payload.parameters[0].type = devAction.parameters[0].type;
        if (param1.GetType() == typeof(int))
        {
          actionMessage.payload.parameters[0].value_integer = (int)param1;
        }
    }
    var actionJson = JsonUtility.ToJson(actionMessage);
    Debug.Log("send client message : " + actionJson);
    socket.Emit(devAction.name, new AckImpl((state) => {
      Debug.Log("devAction's " + devAction.name + " result : " + state);
      tempLastServerStateJson = state.ToString();
    }), actionJson);
  }

  void GetState()
  {
    // The payload name and the event name are both "getstate", and the header carries the device
    // id.
    var getState = new GambitProtocolMessageClient<ClientPayload>();
    getState.payload = new ClientPayload();
    getState.payload.name = CLIENT_GET_STATE_EVENT;
    getState.header = new GambitProtocolHeaderClient();
    getState.header.deviceid = deviceUniqueId;
    getState.header.token = "123456789";
    var json = JsonUtility.ToJson(getState);
    Debug.Log("Send getstate : " + json);
    socket.Emit(CLIENT_GET_STATE_EVENT, new AckImpl((state) => {
        Debug.Log("getstate result : " + state);
        tempLastServerStateJson = state.ToString();
      }), json);
  }

  public void DisconnectServer()
  {
    // Can be called more than once: when the socket is already null, it only resets the state.
    if (socket != null)
    {
      socket.Disconnect();
      socket = null;
    }
    socketState = SocketState.NotConnected;
  }

}

/*
 * Connects to serverUrl over websocket at Start and logs the connection. sendMsg emits getstate
 * with a JSON token and logs the acknowledgement, and OnDestroy closes the socket.
 */
using UnityEngine;
using Quobject.SocketIoClientDotNet.Client;

public class test_socketio : MonoBehaviour
{
    public string serverUrl = "http://10.1.1.169:3001/socket.io/";
    private Socket socket;

    void Start()
    {
      var options = new IO.Options();
      options.Transports = Quobject.Collections.Immutable.ImmutableList.Create<string>("websocket");
      socket = IO.Socket(serverUrl, options);
      socket.On(Socket.EVENT_CONNECT, () =>
          {
              Debug.Log("Socket.IO connected");
          });
    }

    /// <summary>
    /// Needs Start to have run first, since it uses the socket created there.
    /// </summary>
    public void sendMsg()
    {
        var token = new Token();
        var tokenStr = JsonUtility.ToJson(token);
        Debug.Log("Send getstate : " + tokenStr);

        socket.Emit("getstate", new AckImpl((state) => {
        Debug.Log("getstate result : " + state);
      }), tokenStr);

    }

    void OnDestroy()
    {
      if (socket != null)
      {
        socket.Disconnect();
        socket = null;
      }
    }

    /// <summary>
    /// JsonUtility serializes its public field, so the sent JSON has a single "token" key.
    /// </summary>
    class Token
    {
        public string token = "123456789";
    }
}

using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Joins the connection and the transmission; the transmission receives a reference to the
/// connection so it can rebind handlers after each reconnect.
/// </summary>
public class MessengingDeviceCore
{
    /// <summary>
    /// Establish socket connection and API calls to the GameSTM (Back-End)
    /// </summary>
    public MessengingDeviceCore(MessengingDevice messengingDevice) { MessengingDevice = messengingDevice; _connection = new MessengingDeviceConnection(this); _transmission = new MessengingDeviceTransmission(_connection); }

    private MessengingDeviceConnection _connection;
    private MessengingDeviceTransmission _transmission;

    public MessengingDevice.Connection ConnectionStatus { get { return _connection.ConnectionStatus; } }
    public bool LikelyToLost { get { return _connection.LikelyToLost; } }
    public bool TooManyRetries { get { return _connection.TooManyRetries; } }

    public event MessengingDevice.ConnectivityChangedDelegate ConnectivityChanged { add { _connection.ConnectivityChanged += value; } remove { _connection.ConnectivityChanged -= value; } }

    //---- FOR SOCKET CALL
    public void On(string topic, Action<string> handler) { _transmission.On(_connection.Socket, topic, handler); }


    //---- FOR SOCKET TRANSMISSION
    public bool Emit(string topic, string message, Action<string> handler) { return _transmission.Emit(_connection.Socket, topic, message, handler); }


    //---- MIGHT BE DEPRECATED IN THE FUTURE

    public MessengingDevice MessengingDevice { get; private set; }

    public void Dispose() { _connection.Dispose(); _transmission.Dispose(); }

    /// <summary>
    /// MesengingDeviceCore ensure no memory exhaustion on out of context scenarios
    /// </summary>
    public void Update()
    {
        _connection.Update();//connection update

        // Handlers and acknowledgements queued from socket threads are delivered only while
        // connected, and always on the main thread.
        if (_connection.ConnectionStatus == global::MessengingDevice.Connection.Connected)
            _transmission.Update(); //transmission update
    }
}

/*
 * Keeps one Socket.IO connection to the server endpoint in Client.Info and reconnects it on a
 * timer. Socket callbacks only write a requested status into _connectionStatusTarget, and the
 * per-frame Update applies it, so status changes and their events happen inside Update. The
 * ConnectionStatus setter logs the change, raises ConnectivityChanged and arms the countdown for
 * the new state. Update spends that countdown and calls _ReConnect when it runs out. Each
 * reconnect raises the retry count, and a successful connect resets it to zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Quobject.SocketIoClientDotNet.Client;
using IO = Quobject.SocketIoClientDotNet.Client.IO;

public class MessengingDeviceConnection
{
    /// <summary>
    /// Seconds to wait in NotConnected before Update tries again.
    /// </summary>
    const float AUTO_CONNECT_DELAY = 3f;
    /// <summary>
    /// Seconds allowed in Connecting before Update gives up and reconnects.
    /// </summary>
    const float CONNECT_TIMEOUT = 5f;
    /// <summary>
    /// Retry-count thresholds, compared with the int counter. One failed or pending attempt counts
    /// as likely lost, and three attempts without a connect count as too many.
    /// </summary>
    const float LIKELY_TO_LOST_RETRY = 1f;
    const float TOO_MANY_RETRY = 3f;

    /// <summary>
    /// Raised by _ReConnect and reset only by EVENT_CONNECT. Example: an auto-connect makes it 1,
    /// then two connect timeouts make it 2 and 3, and TooManyRetries turns true.
    /// </summary>
    private int currentRetryCount;
    private MessengingDeviceCore _messengingDeviceCore; //only for easier accessing other dependent object
    private GambitClient _gambitClient { get { return _messengingDeviceCore.MessengingDevice.GambitClient; } }

    /// <summary>
    /// A countdown below zero is spent and stays idle until the setter arms it again on a status
    /// change.
    /// </summary>
    private float autoConnectCountdown;
    private float connectingCountdown;
    public Socket Socket { get; private set; }
    public bool LikelyToLost { get { return currentRetryCount >= LIKELY_TO_LOST_RETRY; } }
    public bool TooManyRetries { get { return currentRetryCount >= TOO_MANY_RETRY; } }

    public MessengingDeviceConnection(MessengingDeviceCore messengingDeviceCore)
    {
        _messengingDeviceCore = messengingDeviceCore;
        // Set on the field, so the setter does not run and autoConnectCountdown stays 0. The first
        // Update therefore takes it below zero and calls _ReConnect, which makes the first connect
        // attempt.
        _connectionStatus = MessengingDevice.Connection.NotConnected; //initial value
    }

    public void Dispose()
    {
        _Disconnect();
        _messengingDeviceCore = null;
    }

    public event MessengingDevice.ConnectivityChangedDelegate ConnectivityChanged;
    /// <summary>
    /// Written by socket callbacks and read and cleared by Update. None means no status change is
    /// pending.
    /// </summary>
    private MessengingDevice.Connection _connectionStatusTarget;
    private MessengingDevice.Connection _connectionStatus;
    public MessengingDevice.Connection ConnectionStatus
    {
        get { return _connectionStatus; }
        private set
        {
            if (value != _connectionStatus)
            {
                MessengingDevice.Connection before = _connectionStatus;
                _connectionStatus = value;

                if (_connectionStatus == MessengingDevice.Connection.Connecting)
                    LogSocketStatus("Connecting... Socket");
                else if (_connectionStatus == MessengingDevice.Connection.Connected)
                    LogSocketStatus("Socket Connected!!!");
                else if (_connectionStatus == MessengingDevice.Connection.NotConnected)
                    LogSocketStatus("Socket Disconnected");

                // Subscribers see the new status before the countdowns below are armed.
                if (ConnectivityChanged != null)
                    ConnectivityChanged.Invoke(before, _connectionStatus);

                if (_connectionStatus == MessengingDevice.Connection.NotConnected)
                    autoConnectCountdown = AUTO_CONNECT_DELAY;
                if (_connectionStatus == MessengingDevice.Connection.Connecting)
                    connectingCountdown = CONNECT_TIMEOUT;
            }
        }
    }
    private void LogSocketStatus(string message)
    {
        Debug.Log("<<<< " + message + " >>>> roomid:" + _gambitClient.Info.room_id + " | endpoint:" + _gambitClient.Info.server_endpoint);
    }

    /// <summary>
    /// MesengingDeviceCore ensure no memory exhaustion on out of context scenarios
    /// </summary>
    public void Update()
    {
        // Takes the request and clears it before acting. A callback that writes after the clear is
        // applied on the next Update.
        if (_connectionStatusTarget != MessengingDevice.Connection.None)
        {
            MessengingDevice.Connection target = _connectionStatusTarget;
            _connectionStatusTarget = MessengingDevice.Connection.None;
            // A NotConnected request goes through _Disconnect, so the socket is dropped as well as
            // the status being changed.
            if (target == MessengingDevice.Connection.NotConnected)
                _Disconnect();
            else
                ConnectionStatus = target;
        }

        if (ConnectionStatus == MessengingDevice.Connection.Connecting && connectingCountdown >= 0)
        {
            // Runs once per expiry, because the countdown then stays negative. _ReConnect changes
            // status, and that arms it again.
            if ((connectingCountdown -= Time.deltaTime) < 0)
            {
                Debug.Log("CONNECTING TIMEOUT");
                _ReConnect();
            }
        }
        else if (ConnectionStatus == MessengingDevice.Connection.NotConnected && autoConnectCountdown >= 0)
        {
            if ((autoConnectCountdown -= Time.deltaTime) < 0)
            {
                Debug.Log("AUTOCONNECT");
                _ReConnect();
            }
        }
    }

    /// <summary>
    /// The status becomes Connecting before the socket exists, so the setter arms the 5 second
    /// timeout even if socket creation fails.
    /// </summary>
    private void _Connect()
    {
        ConnectionStatus = MessengingDevice.Connection.Connecting;

        try
        {
            IO.Options o = new IO.Options();

            o.Timeout = 3000;
            o.ExtraHeaders = new Dictionary<string, string>();
            // Sends the session token as the tablekey header and allows only the websocket
            // transport.
            o.ExtraHeaders.Add("tablekey", _gambitClient.Info.session_token);
            o.Transports = Quobject.Collections.Immutable.ImmutableList.Create<string>("websocket");
            Socket = Quobject.SocketIoClientDotNet.Client.IO.Socket(_gambitClient.Info.server_endpoint, o);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            ConnectionStatus = MessengingDevice.Connection.NotConnected;
            // When the socket cannot be created, the client is killed and no retry follows.
            _gambitClient.Kill();
            return;
        }

        Socket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT, () =>
        {
            Debug.Log("Socket.IO EVENT_CONNECT");
            // Only the target is written here. Update then sets Connected, and that raises
            // ConnectivityChanged.
            _connectionStatusTarget = MessengingDevice.Connection.Connected;
            currentRetryCount = 0;
        });

        Socket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_CONNECT_ERROR, () =>
        {
            Debug.Log("Socket.IO EVENT_CONNECT_ERROR");
            // Error and disconnect callbacks also only write the target; Update disconnects.
            _connectionStatusTarget = MessengingDevice.Connection.NotConnected;
        });

        Socket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_ERROR, () =>
        {
            Debug.Log("Socket.IO EVENT_ERROR");
            _connectionStatusTarget = MessengingDevice.Connection.NotConnected;
        });
        Socket.On(Quobject.SocketIoClientDotNet.Client.Socket.EVENT_DISCONNECT, () =>
        {
            Debug.Log("Socket.IO EVENT_DISCONNECT");
            _connectionStatusTarget = MessengingDevice.Connection.NotConnected;
        });
    }

    /// <summary>
    /// Sets NotConnected first, which arms the 3 second auto-connect, and only then drops the
    /// socket.
    /// </summary>
    private void _Disconnect()
    {
        ConnectionStatus = MessengingDevice.Connection.NotConnected;
        if (Socket != null)
        {
            Socket.Disconnect();
            Socket = null;
        }
    }

    /// <summary>
    /// The counter rises before the attempt. _Disconnect passes through NotConnected, and _Connect
    /// then arms the Connecting timeout.
    /// </summary>
    private void _ReConnect()
    {
        currentRetryCount++;
        _Disconnect();
        _Connect();
    }
}

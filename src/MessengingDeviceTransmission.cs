/*
 * Queues socket listeners and acknowledged emits, and hands their results to handlers from Update
 * instead of from socket callbacks. Listeners registered with On are kept and attached again to
 * the new Socket each time the connection reports Connected. Emits need a live socket, and each
 * stays registered until its acknowledgement has reached its handler once. Core calls Update only
 * while Connected, so results that arrive during an outage wait in the buffers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Quobject.SocketIoClientDotNet.Client;

/// <summary>
/// Has capability for maintaining long-run connections by using socket-based workaround (reconnection is not its problem)
/// </summary>
public class MessengingDeviceTransmission
{
    /// <summary>
    /// Subscribes to connectivity changes so that stored listeners can be attached to each new
    /// socket.
    /// </summary>
    public MessengingDeviceTransmission(MessengingDeviceConnection messengingDeviceConnection){ _connection = messengingDeviceConnection; _connection.ConnectivityChanged += _ConnectivityChanged; }

    private MessengingDeviceConnection _connection;

    private class OnInfo
    {
        public string topic;
        public System.Action<string> handler;
        /// <summary>
        /// Filled by the socket callback under a lock, and emptied by Update under the same lock.
        /// </summary>
        public List<object> pendingMessages = new List<object>();
        private int resultCount;
        public void ApplyTo(Socket socket)
        {
            socket.On(topic, (obj) => { Debug.Log(" >>  ON '" + topic + "' : " + obj); lock (pendingMessages) { pendingMessages.Add(obj); resultCount++; } });
        }
        public void Update()
        {
            if (resultCount > 0)
            {
                lock (pendingMessages)
                {
                    // Only the newest buffered message is delivered. Example: if three messages
                    // arrive between two Updates, the handler runs once with the third and the
                    // other two are discarded.
                    handler.Invoke(pendingMessages[pendingMessages.Count-1].ToString());
                    pendingMessages.Clear();
                    resultCount = 0;
                }
            }
        }
    }

    private class EmitInfo
    {
        public string topic;
        public string message;
        public System.Action<string> handler;
        /// <summary>
        /// Stays null until the acknowledgement arrives, and the handler waits for that.
        /// </summary>
        public object result;
        public bool isDone;
        public void ApplyTo(Socket socket)
        {
            Debug.Log(">>  EMIT '" + topic + "' : " + message);
            socket.Emit(topic, new Quobject.SocketIoClientDotNet.Client.AckImpl((obj) => { result = obj; }), message);
        }
        public void Update()
        {
            // isDone makes the handler run once, and Update then removes the entry.
            if (!isDone && result != null)
            {
                handler.Invoke(result.ToString());
                isDone = true;
            }
        }
    }

    private List<OnInfo> onInfoRegistry = new List<OnInfo>();
    private List<EmitInfo> emitInfoRegistry = new List<EmitInfo>();
    private Queue<EmitInfo> emitInfoRegistryToRemove = new Queue<EmitInfo>();
    //recoonect still a problem, cause the connection handling is another state of an object relative to the service itself


    public void Dispose()
    {
        _connection.ConnectivityChanged -= _ConnectivityChanged;
        _connection = null;

        onInfoRegistry.Clear();
        emitInfoRegistry.Clear();
        emitInfoRegistryToRemove.Clear();
    }
    public void On(Socket socket, string topic, Action<string> handler){
            OnInfo on = new OnInfo() { topic = topic, handler = handler};
        onInfoRegistry.Add(on);
        // A listener added while there is no socket is still stored, and _ConnectivityChanged
        // attaches it on the next connect.
        if (socket != null) 
            on.ApplyTo(socket);
    }

    public bool Emit(Socket socket, string topic, string message, Action<string> handler){
        // With no socket the emit is not queued for later. The false result is returned through
        // MessengingDevice.EmitAction.
        if (socket == null)
        {
            Debug.LogWarning("EMIT '" + topic + "' discarded because there is no connected socket");
            return false;
        }
        EmitInfo emit = new EmitInfo() { topic = topic, message = message, handler = handler };
        emitInfoRegistry.Add(emit);
        emit.ApplyTo(socket);
        return true;
    }

    private void _ConnectivityChanged(MessengingDevice.Connection before, MessengingDevice.Connection after)
    {
        if (after == MessengingDevice.Connection.Connected)
        {
            // The connection updates its status before raising the event, and its Socket is
            // created before Connected is set. A mismatch here means the two objects disagree, so
            // it throws.
            if (_connection.Socket == null || _connection.ConnectionStatus != MessengingDevice.Connection.Connected)
                throw new InvalidOperationException();
            foreach (var onInfo in onInfoRegistry)
                onInfo.ApplyTo(_connection.Socket);
        }
    }


    public void Update(){

        if (onInfoRegistry.Count > 0)
            for (int i = 0; i < onInfoRegistry.Count; i++)
            {
                if (onInfoRegistry[i] == null)
                    continue;
                onInfoRegistry[i].Update();
            }

        if (emitInfoRegistry.Count > 0)
            for (int i = 0; i < emitInfoRegistry.Count; i++)
            {
                if (emitInfoRegistry[i] == null)
                    continue;
                emitInfoRegistry[i].Update();
                if (emitInfoRegistry[i].isDone)
                    emitInfoRegistryToRemove.Enqueue(emitInfoRegistry[i]);
            }

        // Finished emits are removed after the loop, so the list is not changed while it is being
        // indexed.
        while (emitInfoRegistryToRemove.Count > 0)
            emitInfoRegistry.Remove(emitInfoRegistryToRemove.Dequeue());

    }

}

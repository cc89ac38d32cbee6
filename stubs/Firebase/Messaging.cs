// Stand-in for Firebase Cloud Messaging (Firebase.Messaging, Google's push service). The device's
// registration token is made up once per process and handed to each TokenReceived handler as it is
// added. Messages come only when the host or a test calls FirebaseMessaging.Receive.
using System;
using System.Collections.Generic;

namespace Firebase.Messaging
{
    public static class FirebaseMessaging
    {
        static readonly string token = "stub-fcm-" + Guid.NewGuid().ToString("N");
        static EventHandler<TokenReceivedEventArgs> tokenReceived;

        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { tokenReceived += value; value?.Invoke(null, new TokenReceivedEventArgs(token)); }
            remove { tokenReceived -= value; }
        }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>Delivers a push message to the MessageReceived handlers, as the service would.</summary>
        public static void Receive(FirebaseMessage message)
        {
            MessageReceived?.Invoke(null, new MessageReceivedEventArgs(message));
        }
    }

    public sealed class FirebaseMessage
    {
        public string From { get; set; }
        public string MessageType { get; set; }
        public string MessageId { get; set; }
        public byte[] RawData { get; set; }
        public FirebaseNotification Notification { get; set; }
        public IDictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
    }

    public sealed class FirebaseNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public TokenReceivedEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
        public FirebaseMessage Message { get; }
    }
}

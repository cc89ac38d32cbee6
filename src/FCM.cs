/*
 * Receives Firebase Cloud Messaging registration tokens and messages through a lazily created
 * singleton that survives scene loads. The first access to Instance or FCM_Token creates the
 * GameObject; AddComponent runs Awake at once, which subscribes to the token and message events,
 * and OnDestroy unsubscribes them. The latest token is kept in Token for login requests, and each
 * message is logged and, when its data has both "type" and "content" entries, passed to
 * ServerPush.Handle.
 */
using UnityEngine;
using System.Collections.Generic;
using Firebase.Messaging;

/// <summary>
/// FCM Core Functionality
/// </summary>
public class FCM : MonoBehaviour {
	#region Singleton
	static FCM _instance = null;
	public static FCM Instance {
		get {
			if(_instance == null) {
				GameObject go = new GameObject("FCM");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<FCM>();
			}
			return _instance;
		}
	}
	#endregion


	#region Properties
	public string Token {
		get;set;
	}
	public static string FCM_Token {
		// Until a token has arrived this returns an empty string rather than null.
		get{ return Instance.Token ?? string.Empty; }
	}
	#endregion


    #region Monobehaviour Functions
	void Awake() {
		FirebaseMessaging.TokenReceived 	+= OnTokenReceived;
		FirebaseMessaging.MessageReceived 	+= OnMessageReceived;
		Debug.Log("=== Unity FCM Init ===");
	}
	void OnDestroy() {
		FirebaseMessaging.TokenReceived 	-= OnTokenReceived;
		FirebaseMessaging.MessageReceived 	-= OnMessageReceived;
		Debug.Log("=== Unity FCM UnInit ===");
	}
    #endregion


    #region FCM Callbacks
	// Token Call-back
	private void OnTokenReceived(object sender, TokenReceivedEventArgs e) {
        Token = e.Token;
        Debug.Log("=== Unity FCM OnTokenReceived === \n" + "Received Registration Token: " + e.Token);
    }
	// Message Call-Back
	private void OnMessageReceived(object sender, MessageReceivedEventArgs e) {
        try {
            Debug.Log( "=== Unity FCM OnMessageReceived === \n" +
                "Received a new message from: " + e.Message.From +
                "\nMessage Type: " + e.Message.MessageType +
                "\nMessage ID" + e.Message.MessageId
            );
            Debug.Log(e.Message.RawData);

            // Log Notification First 
            if(e.Message.Notification != null) {
                Debug.Log("Notification Title: " + e.Message.Notification.Title);
                Debug.Log("Notification Body: " + e.Message.Notification.Body);
            } else {
                Debug.Log("No Notification!!");
            }
            // Log Data Second
            foreach(KeyValuePair<string, string> kPair in e.Message.Data) {
                Debug.Log("Data Key: " + kPair.Key + " Value: " + kPair.Value);
            }

            // Try Server Push Handling
            string type;
            string content;
            // A message lacking either key is only logged.
            if( e.Message.Data.TryGetValue("type", out type) && e.Message.Data.TryGetValue("content", out content) ) {
                ServerPush.Handle(type, content);
            }
        } catch(System.Exception ex) {
            // Exceptions from logging or from ServerPush.Handle, including the parse error
            // _HandleChange rethrows, end here as a log entry.
            Debug.Log("Exception found in FCM.OnMessageReceived()\n" + ex);
        }
    }
    #endregion
}

/*
 * Applies server-pushed updates that arrive as FCM data messages; only the "change" type is
 * handled and any other type is ignored.
 */
using UnityEngine;
using System;

public static class ServerPush {
    public static void Handle(string type, string content) {
        switch(type) {
            case "change":
                _HandleChange(content);
                break;
            default:
                break;
        }
    }


    // Supported Server Push Types
    [Serializable]
    class ChangeContent {
        public Local.Change[] items;
    }

    private static void _HandleChange(string content) {
        ChangeContent changeContent = null;
        try {
            // JsonUtility maps a JSON "items" array onto the items field; each change is then
            // stored in array order, and a missing items field stores nothing.
            changeContent = JsonUtility.FromJson<ChangeContent>(content);
        } catch(System.Exception e) {
            Debug.LogError("Unable to parse ChangeContent from server push:\n" + e);
            throw e;
        }
        if(null != changeContent && null != changeContent.items) {
            foreach( var change in changeContent.items ) {
                Local.Store(change);
            }
        }
    }
}

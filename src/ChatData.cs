/*
 * Plain data holder pairing an id string with a message string.
 */
using UnityEngine;

public class ChatData {
    public string id;
    public string msg;

    public ChatData() {
    }
}

/*
 * Timed notification banner reached through static calls on the instance set by Init; Show starts
 * a countdown in seconds and Update hides the banner when it runs out.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationUI : MonoBehaviour {
    private static NotificationUI _instance;

    public Text notifcationText;

    private float timer;
    
    public void Init() {
        _instance = this;
        _instance.gameObject.SetActive(false);
    }

    private void SetNotificationText(float time, string text) {
        timer = time;
        notifcationText.text = text;
    }

    public static void Show(string text = null, float time = 2.5f) {
        _instance.SetNotificationText(time, text);
        _instance.gameObject.SetActive(false);
        // Switching off and on again re-enables the object even when a notification is already
        // showing.
        _instance.gameObject.SetActive(true);
    }

    public static void LocalizedShow(string id, string defaultText = null) {
        Show(LocalizationService.Get(id, defaultText));
    }

    public static void LocalizedShow(string id, string defaultText = null, params string[] variables) {
        Show(LocalizationService.Get(id, defaultText, variables));
    }

    public static void Hide() {
        _instance.timer = 0f;
        _instance.gameObject.SetActive(false);
    }

    private void Update() {
        // Update only runs while the banner is active; with the default 2.5 s it hides on the
        // first frame the timer drops below zero, while a time of zero or less leaves it up until
        // Hide is called.
        if(timer > 0f) {
            timer -= Time.deltaTime;
            if(timer < 0f) {
                Hide();
            }
        }
    }
}

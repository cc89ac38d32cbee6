/*
 * Loading overlay reached through static calls on the single instance registered by Init; Init
 * must run before Show or Hide, as BaseScene.Start does.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingUI : MonoBehaviour {
    private static LoadingUI _instance;

    public Text loadingText;
    
    public void Init() {
        _instance = this;
        _instance.gameObject.SetActive(false);
    }

    private void SetLoadingText(string text) {
        loadingText.text = text;
    }

    public static void Show(string text = null) {
        _instance.SetLoadingText(text);
        _instance.gameObject.SetActive(true);
    }

    /// <summary>
    /// A call with only an id and default text binds to this overload, since C# prefers it to the
    /// params form.
    /// </summary>
    public static void LocalizedShow(string id, string defaultText = null) {
        Show(LocalizationService.Get(id, defaultText));
    }

    public static void LocalizedShow(string id, string defaultText = null, params string[] variables) {
        Show(LocalizationService.Get(id, defaultText, variables));
    }

    public static void Hide() {
        _instance.gameObject.SetActive(false);
    }
}

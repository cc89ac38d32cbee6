/*
 * Settings dialog that mirrors the sound setting in a toggle and a localized label, highlights the
 * button of the active language, and passes language choices to the localization service. The
 * label is rebuilt whenever the language changes, because its text comes from a localized key.
 */
using System;
using System.Runtime;
using UnityEngine;
using UnityEngine.UI;


public class MenuSceneUI_ProfileSettingsDialog : MonoBehaviour, MenuSceneUI.IDialog
{
    public MenuScene menuScene;
    public Toggle soundOnToggle;
    public Text soundOnToggle_label;

    public LanguageObject[] languages;

    [Serializable]
    public class LanguageObject
    {
        public string language_code;
        public ButtonHighlight highlight;
    }

    void Awake()
    {
        UpdateSoundOnToggle();
        LocalizationService.LanguageChanged += LocalizationService_LanguageChanged;
    }

    private void Start()
    {
        UpdateLanguageButtonHighlight();
    }

    private void LocalizationService_LanguageChanged(string obj)
    {
        UpdateSoundOnToggle();
    }

    void OnDestroy()
    {
        LocalizationService.LanguageChanged -= LocalizationService_LanguageChanged;
    }

    void UpdateSoundOnToggle()
    {
        soundOnToggle.isOn = AudioService.IsSoundOn;
        // The key and the fallback text both follow the current sound state, e.g. sound off
        // selects menuscene_settings_soundoff with the fallback Off.
        string key = AudioService.IsSoundOn ? "menuscene_settings_soundon" : "menuscene_settings_soundoff";
        soundOnToggle_label.text = LocalizationService.Get(key, AudioService.IsSoundOn ? "On" : "Off");
    }

    /// <summary>
    /// Compares codes as exact strings and only ever turns matching highlights on; it runs once, in
    /// Start.
    /// </summary>
    void UpdateLanguageButtonHighlight()
    {
        for (int a = 0; a < languages.Length; a++)
        {
            if (languages[a].language_code == LocalizationService.CurrentLanguageCode)
                languages[a].highlight.IsOn = true;
        }
    }

    public void OnSoundToggleChanged(bool on)
    {
        // The service is updated before the UI is redrawn so the label reads the new state.
        AudioService.IsSoundOn = on;
        UpdateSoundOnToggle();
    }

    public void SelectLanguage(string languageCode)
    {
        LocalizationService.SetLanguage(languageCode);
    }

    public void Suggest()
    {
        Application.OpenURL("mailto:feedback@support.example");
    }
}

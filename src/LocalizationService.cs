using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Localized texts. Each language has a flat {key: text} file, Localization/&lt;code&gt;.json beside
/// the game's binaries ("en", "th"). A text may hold {name} placeholders, filled from the name/value
/// pairs of the call.
/// </summary>
public static class LocalizationService
{
    private const string LANGUAGE_PREF_KEY = "language";
    private const string BASE_LANGUAGE = "en";

    private static readonly Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();

    public static event Action<string> LanguageChanged;

    /// <summary>
    /// False until SetLanguage is first called; the choice is kept in PlayerPrefs.
    /// </summary>
    public static bool HasSelectedLanguage
    {
        get { return PlayerPrefs.HasKey(LANGUAGE_PREF_KEY); }
    }

    /// <summary>
    /// "en" until a language is selected.
    /// </summary>
    public static string CurrentLanguageCode
    {
        get { return PlayerPrefs.GetString(LANGUAGE_PREF_KEY, BASE_LANGUAGE); }
    }

    public static void SetLanguage(string code)
    {
        PlayerPrefs.SetString(LANGUAGE_PREF_KEY, code);
        if (LanguageChanged != null)
        {
            LanguageChanged(code);
        }
    }

    /// <summary>
    /// True when the current language's file, or the English one, has the key.
    /// </summary>
    public static bool Exist(string key)
    {
        string text;
        return Find(key, out text);
    }

    /// <summary>
    /// The text of the key: from the current language's file, else from the English one, else
    /// defaultText, else the key itself. keyValuePairs alternate name and value: ("time", "10:00")
    /// turns {time} into 10:00.
    /// </summary>
    public static string Get(string key, string defaultText, params string[] keyValuePairs)
    {
        string text = Lookup(key, defaultText);
        if (keyValuePairs != null)
        {
            for (int i = 0; i + 1 < keyValuePairs.Length; i += 2)
            {
                text = Fill(text, keyValuePairs[i], keyValuePairs[i + 1]);
            }
        }
        return text;
    }

    private static string Lookup(string key, string defaultText)
    {
        string text;
        if (Find(key, out text))
            return text;
        return defaultText ?? key;
    }

    private static string Fill(string text, string name, string value)
    {
        if (text == null || name == null)
            return text;
        return text.Replace("{" + name + "}", value ?? string.Empty);
    }

    private static bool Find(string key, out string text)
    {
        text = null;
        if (key == null)
            return false;
        return Texts(CurrentLanguageCode).TryGetValue(key, out text) || Texts(BASE_LANGUAGE).TryGetValue(key, out text);
    }

    /// <summary>
    /// A language's file is read once. A missing or unreadable file gives no texts.
    /// </summary>
    private static Dictionary<string, string> Texts(string code)
    {
        Dictionary<string, string> table;
        if (!texts.TryGetValue(code, out table))
        {
            table = new Dictionary<string, string>();
            string path = Path.Combine(AppContext.BaseDirectory, "Localization", code + ".json");
            try
            {
                if (File.Exists(path))
                    table = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) ?? table;
                else
                    Debug.LogWarning("No localization file for language " + code + ": " + path);
            }
            catch (Exception e)
            {
                Debug.LogError("Cannot read localization file " + path + ": " + e.Message);
            }
            texts[code] = table;
        }
        return table;
    }
}

using UnityEngine;

/// <summary>
/// The sound setting, kept in PlayerPrefs across runs; sound is on until turned off.
/// </summary>
public static class AudioService
{
    const string SOUND_ON_KEY = "SOUND_ON";

    public static bool IsSoundOn
    {
        get
        {
            return PlayerPrefs.GetInt(SOUND_ON_KEY, 1) == 1;
        }
        set
        {
            PlayerPrefs.SetInt(SOUND_ON_KEY, value ? 1 : 0);
        }
    }
}

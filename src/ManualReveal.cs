/*
 * Keeps the manual reveal setting in memory and in PlayerPrefs, loading it once on first use. The
 * setter writes through at once, storing 1 for on and 0 for off.
 */
using UnityEngine;

/// <summary>
/// Used to store gambit round manual reveal option
/// </summary>
public static class ManualReveal
{
    private const string isManualRevealKey = "MANUAL_REVEAL";

    private static bool _isManualReveal;

    static ManualReveal()
    {
        _isManualReveal = PlayerPrefs.GetInt(isManualRevealKey, 0) == 1;
    }

    public static bool IsOn
    {
        get { return _isManualReveal; }
        set
        {
            _isManualReveal = value;
            PlayerPrefs.SetInt(isManualRevealKey, _isManualReveal ? 1 : 0);
        }
    }
}

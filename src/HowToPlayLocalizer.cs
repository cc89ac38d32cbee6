/*
 * Each time it is enabled, shows the how-to-play panel for the current language and hides the
 * others, falling back to the English panel.
 */
using System.Collections.Generic;
using UnityEngine;

public class HowToPlayLocalizer : MonoBehaviour
{

    public GameObject eng;
    public GameObject th;

    Dictionary<string, GameObject> langMap = new Dictionary<string, GameObject>();

    void Awake()
    {
        // Keys are compared with LocalizationService.CurrentLanguageCode in OnEnable, and Add
        // throws if Awake runs twice on one map.
        langMap.Add("th", th);
        langMap.Add("en", eng);
    }

    private void OnEnable()
    {

        bool shown = false;
        foreach (var item in langMap)
        {
            if (item.Key == LocalizationService.CurrentLanguageCode)
            {
                shown = true;
                item.Value.SetActive(true);
            }
            else
            {
                item.Value.SetActive(false);
            }
        }
        // With no matching code every panel was just hidden, so the English one is turned back on.
        if (!shown)
        {
            eng.gameObject.SetActive(true);
        }

    }
}

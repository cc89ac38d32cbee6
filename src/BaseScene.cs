/*
 * Hides and registers the loading and notification overlays, then opens the first-launch scene if
 * no language has been chosen yet, otherwise the launch scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseScene : MonoBehaviour {
    public LoadingUI loadingUI;
    public NotificationUI notificationUI;
    private void Start() {
        loadingUI.gameObject.SetActive(false);
        loadingUI.Init();

        notificationUI.gameObject.SetActive(false);
        notificationUI.Init();

        if(LocalizationService.HasSelectedLanguage) {
            SceneSwitcher.Add<LaunchScene>();
        } else {
            SceneSwitcher.Add<FirstLaunchScene>();
        }
    }
}

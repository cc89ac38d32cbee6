/*
 * Language picker for first launch. It defaults to English, each toggle sets its language whatever
 * isOn is, and Confirm adds the launch scene.
 */
using UnityEngine;

public class FirstLaunchScene : MonoBehaviour
{
	void Awake() {
		LocalizationService.SetLanguage("en");
	}

	public void OnToggleValueChanged_English(bool isOn) {
		LocalizationService.SetLanguage("en");
	}

	public void OnToggleValueChanged_Thai(bool isOn) {
		LocalizationService.SetLanguage("th");
	}

	public void ButtonClicked_Confirm() {
		SceneSwitcher.Add<LaunchScene>();
	}
}

/*
 * Launch gate. It starts the version and maintenance check, shows any warning and the retry
 * button, and switches to login once every condition holds.
 */
using System;
using UnityEngine;

public class LaunchScene : MonoBehaviour
{
    public LaunchSceneUI launchSceneUI;

    private bool isValidToLaunch;
	private float fakeTimer = 0f;
	private bool localizationUpdated = true;

    // ----------------------------
    // Check App Version
    // ----------------------------
    void Start()
    {
        AppVersionAndMaintenanceCheck.Instance.Updated += this.OnVersionAndMaintenanceChecked;
        AppVersionAndMaintenanceCheck.Check();
    }

    void OnDestroy() {
        AppVersionAndMaintenanceCheck.Instance.Updated -= this.OnVersionAndMaintenanceChecked;
    }
	// ----------------------------
	// ----------------------------

	// ----------------------------
	// Update Launch Screen
	// ----------------------------
	void Update() {
		fakeTimer += Time.deltaTime;
		// All five conditions must hold in the same frame: at least 2 s shown, the localization
		// flag set, a passing version check, a non-empty FCM token and a ready SceneSwitcher.
		// Until then the launch screen stays.
		if(	fakeTimer >= 2f && 
			this.localizationUpdated && 
			this.isValidToLaunch && 
			!string.IsNullOrEmpty(FCM.FCM_Token) && 
			SceneSwitcher.IsReady ) 
		{
			SceneSwitcher.Switch<LoginScene>();
		}
	}
	// ----------------------------
	// ----------------------------

	void OnVersionAndMaintenanceChecked(AppVersionAndMaintenanceCheck check)
	{
		this.isValidToLaunch = check.IsValidToLaunch;
		if (!isValidToLaunch) {
			this.launchSceneUI.warningMessage_Text.text = check.LastWarningMessage;
			this.launchSceneUI.loading_Text.gameObject.SetActive(false);
		}
		// The retry button appears only under maintenance, whether or not launch is otherwise
		// allowed.
		this.launchSceneUI.retry_Button.SetActive(check.IsUnderMaintenance);
	}

	public void Retry()
	{
		// Restores the loading state before re-running the check, whose result arrives again
		// through OnVersionAndMaintenanceChecked.
		this.launchSceneUI.warningMessage_Text.text = null;
		this.launchSceneUI.loading_Text.gameObject.SetActive(true);
		this.launchSceneUI.retry_Button.SetActive(false);
		AppVersionAndMaintenanceCheck.Check();
	}
}

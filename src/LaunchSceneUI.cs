/*
 * View for the launch screen. It starts with no warning and no retry button, and passes retry
 * clicks on to LaunchScene.
 */
using UnityEngine;
using UnityEngine.UI;

public class LaunchSceneUI : MonoBehaviour {
	public LaunchScene launchScene;
	public Text loading_Text;
	public Text warningMessage_Text;
	public GameObject retry_Button;
	
	void Awake () {
		this.warningMessage_Text.text = null;
		this.retry_Button.SetActive(false);
	}

	public void Retry() {
		this.launchScene.Retry();
	}
}

/*
 * Initializes App, then checks each frame until SceneSwitcher is ready and switches to BaseScene.
 */
using UnityEngine;

public class Bootstrap : MonoBehaviour {
    private void Start() {
        App.Init();
    }
    private void Update() {
        if(SceneSwitcher.IsReady) {
            SceneSwitcher.Switch("BaseScene");
        }
    }
}

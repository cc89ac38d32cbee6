/*
 * Dev menu screen whose toggles choose a server and hand the choice and its endpoint to
 * DevMenuScene, which stores them. It also switches to the game or the server dev screen and shows
 * or hides the config canvas. SetSelectedServer replays a restored choice by turning on the
 * matching toggle, whose handler then stores it again and refreshes the server label.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevMenuUI : MonoBehaviour
{
  public DevMenuScene devMenuScene;
  public Canvas menuCanvas;
  public Canvas configCanvas;
  public Text serverText;
  public ToggleGroup toggleGroup;
  public Toggle productionToggle;
  public Toggle sandboxToggle;
  public Toggle devToggle;
  public Toggle customToggle;
  public InputField customInputField;

  void Awake()
  {
    // Both canvas objects stay active, and visibility is switched through Canvas.enabled from here
    // on.
    menuCanvas.gameObject.SetActive(true);
    configCanvas.gameObject.SetActive(true);
  }

  void Start()
  {
    menuCanvas.enabled = true;
    configCanvas.enabled = false;
  }

  public void SetSelectedServer(DevMenuScene.DevMenuSelectedServer selectedServer, string customServerUri)
  {
    // Clearing the group first makes the toggle turned on below register a change, so its handler
    // runs.
    toggleGroup.SetAllTogglesOff();
    // Filled before a toggle goes on, since the Custom toggle's handler stores the field's text.
    customInputField.text = customServerUri;
    if (selectedServer == DevMenuScene.DevMenuSelectedServer.Production)
    {
      productionToggle.isOn = true;
    }
    else if (selectedServer == DevMenuScene.DevMenuSelectedServer.Sandbox)
    {
      sandboxToggle.isOn = true;
    }
    else if (selectedServer == DevMenuScene.DevMenuSelectedServer.Dev)
    {
      devToggle.isOn = true;
    }
    else if (selectedServer == DevMenuScene.DevMenuSelectedServer.Custom)
    {
      customToggle.isOn = true;
    }
  }

  public void ButtonClicked_LaunchGame()
  {
    // Launch needs a non-empty stored endpoint.
    if (string.IsNullOrEmpty(devMenuScene.CustomServerUri))
    {
      Debug.LogError("Server endpoint is not set");
      return;
    }
    SceneSwitcher.Replace<BaseScene>();
  }

  public void ButtonClicked_ServerDev()
  {
    SceneSwitcher.Switch<DevGameSim>();
  }

  public void ButtonClicked_Config()
  {
    configCanvas.enabled = true;
  }

  public void ButtonClicked_ConfigClose()
  {
    configCanvas.enabled = false;
  }

  public void ToggleChanged_Production(bool on)
  {
    // A handler may also run when its toggle turns off; checking isOn means only the toggle that
    // turned on stores a choice.
    if (productionToggle.isOn)
    {
      devMenuScene.ChangeSelectedServer(DevMenuScene.DevMenuSelectedServer.Production, App.PRODUCTION_API_ENDPOINT);
    }
    UpdateServerText();
  }

  public void ToggleChanged_Sandbox(bool on)
  {
    if (sandboxToggle.isOn)
    {
      devMenuScene.ChangeSelectedServer(DevMenuScene.DevMenuSelectedServer.Sandbox, null);
    }
    UpdateServerText();
  }
  
  public void ToggleChanged_Dev(bool on)
  {
    if (devToggle.isOn)
    {
      devMenuScene.ChangeSelectedServer(DevMenuScene.DevMenuSelectedServer.Dev, App.DEVELOPMENT_API_ENDPOINT);
    }
    UpdateServerText();
  }

  public void ToggleChanged_Custom(bool on)
  {
    // The custom address is editable only while Custom is on.
    customInputField.interactable = customToggle.isOn;
    if (customToggle.isOn)
    {
      devMenuScene.ChangeSelectedServer(DevMenuScene.DevMenuSelectedServer.Custom, customInputField.text);
    }
    UpdateServerText();
  }

  public void InputFieldEndEdit_Custom(string value)
  {
    if (customInputField.text != null && customInputField.text.Length > 0)
    {
      // Keeps the current choice but stores the typed text as the URI, even when a preset is
      // selected; empty text stores nothing.
      devMenuScene.ChangeSelectedServer(devMenuScene.SelectedServer, customInputField.text);
    }
    UpdateServerText();
  }
  
  private void UpdateServerText() {
    if (devMenuScene.SelectedServer == DevMenuScene.DevMenuSelectedServer.Custom)
    {
      serverText.text = "Server : " + devMenuScene.CustomServerUri;
    }
    else
    {
    // Presets show the name and the URI on two lines, for example "Server : Dev" followed by the
    // dev endpoint.
    serverText.text = "Server : " + devMenuScene.SelectedServer + "\n" + devMenuScene.CustomServerUri;
    }
  }
}

/*
 * Keeps the dev menu's server choice and custom URI in PlayerPrefs. Start restores both and passes
 * them to DevMenuUI, and ChangeSelectedServer stores each change. After both restore and store,
 * CustomServerUri is copied to RESTHub.EndPoint, so the REST endpoint always follows the latest
 * saved URI.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevMenuScene : MonoBehaviour
{
  public DevMenuUI devMenuUI;
  
  public enum DevMenuSelectedServer
  {
    Production,
    Sandbox,
    Dev,
    Custom
  }
  
  private DevMenuSelectedServer _selectedServer;
  
  public DevMenuSelectedServer SelectedServer
  {
    get { return _selectedServer; }
    set
    {
      _selectedServer = value;
      // A static copy of the choice, readable without a reference to this component.
      StaticSelectedServer = value;
    }
  }
  
  public static DevMenuSelectedServer StaticSelectedServer { get; private set; }

  public string CustomServerUri { get; private set; }

  private void Start()
  {
    RestoreConfig();
    devMenuUI.SetSelectedServer(SelectedServer, CustomServerUri);
  }

  private void ConfigRESTHub()
  {
    // The endpoint comes from the URI alone; for preset servers DevMenuUI passes that preset's
    // endpoint as the URI.
    RESTHub.EndPoint = CustomServerUri;
  }

  public void ChangeSelectedServer(DevMenuSelectedServer selectedServer, string customServerUri)
  {
    SelectedServer = selectedServer;
    CustomServerUri = customServerUri;
    StoreConfig();
  }

  private void RestoreConfig()
  {
    if (PlayerPrefs.HasKey("DevMenuScene_SelectedServer"))
    {
      string selectedServerString = PlayerPrefs.GetString("DevMenuScene_SelectedServer");
      // Falls back to Production when the stored text doesn't name a member; if the key is absent,
      // SelectedServer keeps its default.
      DevMenuSelectedServer selectedServerValue = DevMenuSelectedServer.Production;
      try
      {
        selectedServerValue = (DevMenuSelectedServer)System.Enum.Parse(typeof(DevMenuSelectedServer), selectedServerString);
      }
      catch
      {
      }
      SelectedServer = selectedServerValue;
    }
    CustomServerUri = PlayerPrefs.GetString("DevMenuScene_CustomServerUri", null);
    
    ConfigRESTHub();
  }

  private void StoreConfig()
  {
    PlayerPrefs.SetString("DevMenuScene_SelectedServer", SelectedServer.ToString());
    if (CustomServerUri == null || CustomServerUri.Length == 0)
    {
      // An empty URI removes the key, so the next restore yields null.
      PlayerPrefs.DeleteKey("DevMenuScene_CustomServerUri");
    }
    else
    {
      PlayerPrefs.SetString("DevMenuScene_CustomServerUri", CustomServerUri);
    }
    
    ConfigRESTHub();
  }

}

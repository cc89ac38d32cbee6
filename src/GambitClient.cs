using System;
using static API999K;
using UnityEngine;

/// <summary>
/// Gambit client that mirrors Gambit client data base on the given <see cref="GambitClientInfo"/>. Also manages components to connect with Gambit properly.
/// </summary>
public class GambitClient : MonoBehaviour
{
  /// <summary>
  /// Set only by Init; null until then.
  /// </summary>
  public GambitClientInfo Info { get; private set; }

  public GambitTimer Timer { get; private set; }
  public GambitLoading Loading { get; private set; }
  public GambitStimulator Stimulator { get; private set; }
  public GambitPreAction PreAction { get; private set; }
  public GambitAutoPlay AutoPlay { get; private set; }
  public GambitPlayerMetaService PlayerMetaService { get; private set; }
  public MessengingDevice MessengingDevice { get; private set; }

  public bool IsKilled { get; private set; }

  public event Action<GambitClient> Destroyed;

  /// <summary>
  /// Initialize this <see cref="GambitClient"/>. This will initialize all components this <see cref="GambitClient"/> uses.
  /// Automatically call by <see cref="GambitEngine.GetOrCreateClient"/> thus, you don't need to call this yourself.
  /// </summary>
  /// <typeparam name="TServerPayload">Type of payload which this <see cref="GambitClient"/> expects</typeparam>
  /// <param name="gambitClientInfo">Information about this client. Such as client's <see cref="GambitClientInfo.server_endpoint"/></param>
  public void Init<TServerPayload> (GambitClientInfo gambitClientInfo) where TServerPayload : GambitPayload, new()
  {
    // Components are added to this object, so they are destroyed with it.
    Info = gambitClientInfo;
    Timer = gameObject.AddComponent<GambitTimer>();
    Loading = gameObject.AddComponent<GambitLoading>();
    Stimulator = gameObject.AddComponent<GambitStimulator>();
    PreAction = gameObject.AddComponent<GambitPreAction>();
    AutoPlay = gameObject.AddComponent<GambitAutoPlay>();
    PlayerMetaService = gameObject.AddComponent<GambitPlayerMetaService>();
    MessengingDevice = gameObject.AddComponent<MessengingDevice>();
    // The messenger is typed by the payload the server is expected to send.
    MessengingDevice.Init<TServerPayload>();
  }

  /// <summary>
  /// Remove all information of this client and destroyed this object. It may takes time to cleaning up so always check <see cref="IsKilled"/> to see if this object is actually removed yet.
  /// </summary>
  public void Kill()
  {
    // Guards against a second Destroy call once a kill is pending.
    if (!IsKilled)
    {
      IsKilled = true;
      Destroy(gameObject);
    }
  }

  private void OnDestroy()
  {
    // Also set here so destruction by any path, not only Kill, reports as killed.
    IsKilled = true;
    if (Destroyed != null)
    {
      Destroyed(this);
      // Handlers are dropped after firing so they run once.
      Destroyed = null;
    }
  }
}

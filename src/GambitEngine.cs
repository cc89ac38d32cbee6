using System;
using System.Collections.Generic;
using static API999K;
using UnityEngine;

/// <summary>
/// Process-wide owner of one GambitClient per room id.
/// </summary>
public class GambitEngine : MonoBehaviour
{
  public static GambitEngine Instance { get; private set; }

  Dictionary<string, GambitClient> _clients = new Dictionary<string, GambitClient>();

  public event Action<GambitClient> ClientCreated;
  public event Action<GambitClient> ClientDestroyed;

  public Dictionary<string, GambitClient>.ValueCollection Clients
  {
    get { return _clients.Values; }
  }

  #region Initialize static instance of singleton

  /// <summary>
  /// Created automatically when the game loads and kept across scene changes.
  /// </summary>
  [RuntimeInitializeOnLoadMethod]
  public static void Init()
  {
    if (Instance != null)
    { 
      // A second call throws rather than replacing the live instance.
      throw new InvalidOperationException("Gambit should only be initialized once.");
    }

    var go = new GameObject("GambitEngine");
    Instance = go.AddComponent<GambitEngine>();
    DontDestroyOnLoad(Instance);
  }

  #endregion

  /// <summary>
  /// Destroy all Gambit clients or Gambit clients which the given club ID is presented.
  /// Note : it may not take action immediatly.
  /// </summary>
  /// <param name="clubid">Destroy all Gambit clients with the given Club ID. If not given (<c>null</c>, default to <c>null</c>) (or given with <c>null</c>) then destroy all Gambit clients.</param>
  public void DestroyAllClients(string clubid = null)
  {
    // Collected first because destroying a client removes it from _clients, which would break the
    // enumeration.
    var destroyClients = new Queue<GambitClient>();
    foreach (var client in Clients)
    {
      // A null or empty club id matches every client.
      if (string.IsNullOrEmpty(clubid))
      {
        destroyClients.Enqueue(client);
      }
      else if (client.Info.club_id == clubid)
      {
        destroyClients.Enqueue(client);
      }
    }

    while (destroyClients.Count > 0)
    {
      // DestroyImmediate runs OnDestroy at once, so each client leaves _clients before the next is
      // destroyed.
      GameObject.DestroyImmediate(destroyClients.Dequeue().gameObject);
    }
  }

  /// <summary>
  /// Create or fetch Gambit client from a given client information. If a client is already created with the given room ID inside <see cref="GambitClientInfo"/> then that <see cref="GambitClient"/> will be returned.
  /// </summary>
  /// <param name="gambitClientInfo">Gambit client info used to create and (or) initialize Gambit Client</param>
  /// <returns>Gambit client of the given info</returns>
  public GambitClient GetOrCreateClient(GambitClientInfo gambitClientInfo)
  {
    if (gambitClientInfo.gameplay == RoomGamePlay.ninek)
    {
      return Instance.GetOrCreateClient<NineKPayload>(gambitClientInfo);
    }
    if (gambitClientInfo.gameplay == RoomGamePlay.pokdeng)
    {
      // pokdeng uses the same payload type as ninek.
      return Instance.GetOrCreateClient<NineKPayload>(gambitClientInfo);
    }
    throw new System.NotSupportedException("Gameplay " + gambitClientInfo.gameplay + " is not supported");
  }

  /// <summary>
  /// Keyed only by room id: a second request for the same room returns the first client even if the
  /// other info differs.
  /// </summary>
  public GambitClient GetOrCreateClient<TPayload>(GambitClientInfo info) where TPayload : GambitPayload, new()
  {
    GambitClient gambitClient;
    if (_clients.TryGetValue(info.room_id, out gambitClient))
    {
      return gambitClient;
    }

    // settings must be set, as display_name is read for the object name.
    var go = new GameObject("GambitClient \"" + info.settings.display_name + "\" tableid: " + info.room_id + " [" + info.server_endpoint + "]");
    gambitClient = go.AddComponent<GambitClient>();
    DontDestroyOnLoad(gambitClient);

    gambitClient.Init<TPayload>(info);
    // Removal from _clients is tied to the client's own destruction, so Kill and DestroyAllClients
    // both keep the map in step.
    gambitClient.Destroyed += (GambitClient obj) =>
    {
      _clients.Remove(obj.Info.room_id);
      if (ClientDestroyed != null)
      {
        ClientDestroyed(obj);
      }
    };
    _clients.Add(info.room_id, gambitClient);

    if (ClientCreated != null)
    {
      ClientCreated(gambitClient);
    }

    return gambitClient;
  }

  public GambitClient GetClient(string roomid)
  {
    GambitClient gambitClient;
    if (_clients.TryGetValue(roomid, out gambitClient))
    {
      return gambitClient;
    }
    // Unknown room ids return null rather than throwing.
    return null;
  }
}

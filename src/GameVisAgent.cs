/*
 * Connects a GambitClient to its on-screen game. Init picks the visual prefab for the client's
 * gameplay, replaces any previous controller with a new instance, and requests the club's members.
 * GameScene reads IsKilled to leave the scene and KeepClient to decide whether the client stays
 * alive.
 */
using static API999K;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameVisAgent : MonoBehaviour {
    public bool IsKilled {
        get; private set;
    }

    public bool KeepClient {
        get; set;
    }
	
	public GambitVisualController ninekVis_Prefab;
	public GambitVisualController pokdengVis_Prefab;
    private GambitClient _gambitClient;
	private GambitVisualController _gameVisController;

    public GambitClient Client {
		get {
			return _gambitClient;
		}
	}

    // make sure all gambit gameobjects are already cleaned up
	public void Init(GambitClient gambitClient) {
		_gambitClient = gambitClient;

        GambitVisualController loadingVisPrefab = null;
		if (_gambitClient.Info.gameplay == RoomGamePlay.ninek) {
            loadingVisPrefab = ninekVis_Prefab;
		}
		else if (_gambitClient.Info.gameplay == RoomGamePlay.pokdeng) {
            loadingVisPrefab = pokdengVis_Prefab;					
		}

        // Gameplay values other than ninek and pokdeng create no visual, but the member query
        // below still runs.
        if (loadingVisPrefab != null) {
            if (_gameVisController != null) {
                _gameVisController._UnInit();
                GameObject.Destroy(_gameVisController.gameObject);
                _gameVisController = null;
            }

            _gameVisController = GameObject.Instantiate(loadingVisPrefab);
            _gameVisController.transform.SetParent(this.gameObject.transform, false);

            _gameVisController._Init(this, _gambitClient);
        }
        GlobalQuery.QueryClubMembers(
			this.Client.Info.club_id,
			true,
			null,null);
	}

	public void Kill(bool keepClient) {
        // Only the first call has an effect, so later calls cannot change KeepClient.
        if (! IsKilled) {
            IsKilled = true;
			KeepClient = keepClient;
			_gambitClient = null;
			_gameVisController = null;
        }
	}
}

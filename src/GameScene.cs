/*
 * Game table scene. It receives a GambitClientInfo through Config, gets or creates the matching
 * client from GambitEngine on its first Update, and passes that client to GameVisAgent for
 * display. Each Local state change re-checks that the client still belongs to a known club that
 * the user is a member of, and kills the client if not. Once the client or the vis agent is
 * killed, Update sends the user back to the club or the menu.
 */
using System;
using UnityEngine;

public class GameScene : ConfigurableScene {
    GambitClientInfo clientInfo;
	public GameVisAgent gameVisAgent;
	public GambitClient gambitClient;

	bool clientCreated = false;

    public override Type ConfigType {
        get { return typeof(GambitClientInfo); }
    }

    public override object DefaultConfig {
        get { return null; }
    }

    public override void Config(object config) {
        this.clientInfo = (GambitClientInfo)config;
    }

    void Awake () {
		Local.OnChange += Local_OnChange;
    }
    
	void Local_OnChange (Local.Change change)
	{
		// - upon change in Local state, must check if state is inconsistant with its associate gambit client
		//   if it is, kill the gambitclient
		if (!this.IsClientValid && this.gambitClient != null) {
			this.gambitClient.Kill();
		}
	}

	void OnDestroy() {
		Local.OnChange -= Local_OnChange;

		// On leaving, the client is killed unless the vis agent was killed with a request to keep
		// it running.
		if (!gameVisAgent.KeepClient && gambitClient != null && !gambitClient.IsKilled) {
			this.gambitClient.Kill();
		}
		gambitClient = null;
	}

    void Update () {
        if (clientCreated) // when server:boot
        {
			if ((gambitClient == null) || (gameVisAgent.IsKilled)|| (gambitClient.IsKilled)) {
                Back();
            }
        }

        // clientCreated is also set when creation throws, so creation is attempted at most once
        // per scene.
        if (!clientCreated) {
            GetOrCreateClient ();
        }
	}

	void GetOrCreateClient()
	{
		// A client must not exist yet; reaching this point with one throws.
		if (gambitClient != null) {
			// assert
			throw new InvalidOperationException();
		}

		try {
			gambitClient = GambitEngine.Instance.GetOrCreateClient(this.clientInfo);
			clientCreated = true;

			// this check is actually redundant, as Local_OnChange will handle this already
			if (!this.IsClientValid) {
				gambitClient.Kill();
				return;
			}
			
			// on creation -> set client to visualize
			gameVisAgent.Init(gambitClient);
			gambitClient.MessengingDevice.Workflow.EnterVisualization();

		} catch (Exception e) {
			clientCreated = true;
			Debug.LogException(e);
			Back();
		}
	}

	bool IsClientValid {
		get {
			if (Local.Cache == null)
				return false;

			if (gambitClient == null || gambitClient.IsKilled)
				return false;
			
			Local.State.Club club = Local.Cache.FindClub(gambitClient.Info.club_id);
			if (club == null)
				return false;
			
			// A club whose member list has not been loaded is accepted; a loaded list must contain
			// the current user.
			if (club.members != null) {
				Local.State.Club.Member member = club.FindMember(Local.Cache.user.id);
				if (member == null)
					return false;
			}
			
			return true;
		}
	}

	void Back() {
		// Returns to the client's club when it has a club ID, and otherwise to the menu's Play
		// tab.
		if (this.gambitClient!=null && this.gambitClient.Info.club_id != null) {
			SceneSwitcher.Switch<ClubScene>(this.gambitClient.Info.club_id);
		}
		else {
			SceneSwitcher.Switch<MenuScene>(MenuScene.Tab.Play);
		}
	}
}

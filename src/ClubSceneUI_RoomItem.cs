/*
 * Renders one club table as a list card. Setup fills in the name, localized gameplay, big blind,
 * player count, artwork and game-mode badge, and marks tables the local engine already holds a
 * client for. A per-frame tick refreshes the countdown and removes the card when time runs out.
 * The same component also backs the panel's create-room button, which only receives a callback and
 * an intro animation through SetupCreateButton.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using static API999K;

//-----------------------------------------------------------------------------
// ClubSceneUI_RoomItem
//-----------------------------------------------------------------------------
public class ClubSceneUI_RoomItem : MonoBehaviour {
    public delegate void RoomItemClickDelegate(ClubSceneUI_RoomItem roomItem);

    public Text tableName_Text;
    public Text gameplay_Text;
    public Text blinds_Text;
    public Text member_Text;
    public Text time_Text;
    public Image miniTable_Image;
    public GameObject playingMarker;
    public BounceIn bounceIn;

    public const string DEFAULT_TABLENAME_KEYWORD = "UNNAMEDTABLE";
    public Sprite miniTableSprite_default;
    public Sprite miniTableSprite_ninek;
    public Sprite miniTableSprite_pokdeng;
    public GameObject logo_ninek;
    public GameObject logo_pokdeng;
    public GameObject gameMode;
    public Text gameModeText;

    RoomItemClickDelegate callback;

    bool alreadyAnimated = false;
    float elapsedTime;
    int lastCheckedSecond;
        
    public Local.State.Club.Table table {
        get;
        private set;
    }

    public void Setup(Local.State.Club.Table table, RoomItemClickDelegate callback) {
        this.callback = callback;
        this.table = table;
        
        // The placeholder name is replaced by a localized label; any other name is shown as it is.
        this.tableName_Text.text = table.settings.display_name == DEFAULT_TABLENAME_KEYWORD 
            ? LocalizationService.Get("clubscene_unnamedtable", "Unnamed Table")
            : table.settings.display_name;

        this.gameplay_Text.text = LocalizationService.Get("global_gameplay_" + table.settings.gameplay, table.settings.gameplay);
        this.blinds_Text.text = LocalizationService.Get("clubscene_roomitem_blinds", "Blinds:" + table.settings.blinds_big, "blinds", table.settings.blinds_big.ToString());

        // Shows current over maximum players; for example, 3 players at a 6-seat table gives
        // "3/6". Missing realtime data counts as 0 players.
        this.member_Text.text = (table.realtimedata ==null? "0" : table.realtimedata.players_count.ToString()) +"/"+ table.settings.players_limit;
        if (table.settings.gameplay == API999K.RoomGamePlay.ninek.ToString()) {
            miniTable_Image.sprite = miniTableSprite_ninek;
        }
        else if (table.settings.gameplay == API999K.RoomGamePlay.pokdeng.ToString()) {
            miniTable_Image.sprite = miniTableSprite_pokdeng;
        }
        else {
            miniTable_Image.sprite = miniTableSprite_default;
        }

        this.logo_ninek.SetActive(table.settings.gameplay == API999K.RoomGamePlay.ninek.ToString());
        this.logo_pokdeng.SetActive(table.settings.gameplay == API999K.RoomGamePlay.pokdeng.ToString());

        this.playingMarker.SetActive(GambitEngine.Instance.GetClient(table.tableid) != null);

        this.UpdateTime();

        // The badge is hidden for an empty mode or the literal "NONE". The text key joins gameplay
        // and mode, such as "pokdeng_mode_" followed by the mode, and falls back to the raw mode
        // string.
        gameMode.SetActive(!string.IsNullOrEmpty(table.settings.gamemode) && table.settings.gamemode != "NONE");

        string gamemodeKey = $"{table.settings.gameplay}_mode_{table.settings.gamemode}";
        gameModeText.text = LocalizationService.Get(gamemodeKey, table.settings.gamemode);
    }

    /// <summary>
    /// Runs at most once per card. When animating, the delay grows by 0.1 s for each earlier
    /// animated card and the shared counter advances, so the fourth animated card (index 3) waits
    /// 0.3 s. Otherwise the card jumps to its end state and the index is left unchanged.
    /// </summary>
    public void SetupAnimation(ref int index, bool animate = false) {
        if (alreadyAnimated)
            return;

        if (animate) {
            this.bounceIn.PauseAndPlay(0.1f * index);
            index += 1;
        } else {
            this.bounceIn.FastForwadToFinish();
        }

        alreadyAnimated = true;
    }

    public void SetupCreateButton(int index, RoomItemClickDelegate callback, bool animate = false) {
        this.callback = callback;
        if (animate) this.bounceIn.PauseAndPlay(0.1f * index);
        else this.bounceIn.FastForwadToFinish();
    }
    
    void UpdateTime() {
        int time = table.TimeLeftInSeconds;
		TimeSpan t = TimeSpan.FromSeconds(time);
		// Formats the time as hh:mm:ss from the TimeSpan parts; for example, 3725 seconds gives
		// 01:02:05.
		time_Text.text = t.Hours.ToString("00") + ":" + t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00");

		// Reaching zero destroys the card, so an expired table drops out of the list on its own.
		if (time == 0) {
			Destroy(gameObject);
		}
    }

    // ensures time ticks
    void Update() {
        if (table != null && table.starttime > 0) {
            this.elapsedTime += Time.deltaTime;
            // elapsedTime % 1 lies in [0, 1), so the rounded value flips between 0 and 1 at each
            // half second. As a result, the countdown text refreshes about twice a second.
            int seconds = Mathf.RoundToInt(this.elapsedTime % 1f);
            if (seconds != lastCheckedSecond) {
                this.lastCheckedSecond = seconds;
                this.UpdateTime();
            }
        }
    }

    public void ButtonClicked() {
        callback(this);
    }
}

/*
 * Shows one of three views: the player's last hand, taken from the controller's current payload; a
 * list of previous hands fetched from the server with "gethistories"; or the details of one
 * clicked hand. Invalidate redraws according to currentView. It runs on controller changes while
 * the panel is active, on enable, when histories arrive and on the see-more buttons. Fetched
 * histories are cached with the game index of the payload that brought them, so a request is sent
 * only when that index has moved on. Rows are cloned from inactive templates and tracked in two
 * lists, so each redraw can destroy the old clones first.
 */
using static API999K;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HistoryUI : MonoBehaviour
{
    /// <summary>
    /// LastGame and PreviousGames are redrawn by Invalidate, while Game is drawn once by
    /// OnHandClicked.
    /// </summary>
    enum View
    {
        LastGame,
        PreviousGames,
        Game
    }

    View currentView;

    #region controller and game state changes

    NineKVisController control;

    /// <summary>
    /// Templates are deactivated so that only their clones appear in the lists. Both subscriptions
    /// made here are removed in OnDestroy.
    /// </summary>
    void Awake()
    {
        this.currentView = View.LastGame;

        control = this.GetComponentInParent<NineKVisController>();
        control.Changed += Control_Changed;
        this.control.GambitClient.MessengingDevice.ServerPayloadReceived += PayloadReceived;
        this.other_hand_uitemplate.gameObject.SetActive(false);
        this.previous_game_template.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        control.Changed -= Control_Changed;
        this.control.GambitClient.MessengingDevice.ServerPayloadReceived -= PayloadReceived;
    }

    /// <summary>
    /// Hidden panels skip the redraw, because OnEnable calls Invalidate anyway when the panel is
    /// shown again.
    /// </summary>
    private void Control_Changed(NineKPayload.Change change)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        this.Invalidate();
    }

    #endregion

    /// <summary>
    /// Each time the panel is opened it returns to the last-game view with the loading and
    /// no-record cards hidden.
    /// </summary>
    void OnEnable()
    {
        this.currentView = View.LastGame;
        this.loading_card.SetActive(false);
        this.no_record.SetActive(false);

        this.Invalidate();
    }

    NineKPayload.HandHistory[] previous_histories_cache;
    /// <summary>
    /// A value of -1 means nothing is cached; otherwise it holds the gi of the payload that
    /// delivered the cache.
    /// </summary>
    int previous_histories_cache_gameindex = -1;

    /// <summary>
    /// Only "gethistories" replies are handled. If the reply has no self player or no histories,
    /// the loading card stays up and the cache is left unchanged.
    /// </summary>
    void PayloadReceived(GambitPayload gambitPayload)
    {
        if (gambitPayload.en != "gethistories")
        {
            return;
        }

        var payload = (NineKPayload)gambitPayload;
        if (payload == null || payload.SelfPlayer == null)
        {
            return;
        }

        var histories = payload.SelfPlayer.hs;
        if (histories == null) { return; }

        this.loading_card.SetActive(false);

        this.previous_histories_cache = histories;
        this.previous_histories_cache_gameindex = gambitPayload.gi;

        Invalidate();
    }

    /// <summary>
    /// Nothing is drawn until the controller has a current payload. In the Game view nothing is
    /// redrawn here, so controller changes keep the clicked hand's details on screen.
    /// </summary>
    void Invalidate()
    {
        var payload = this.control.Current;
        if (payload == null)
        {
            return;
        }

        if (currentView == View.LastGame)
        {


            this.ShowGameDetails(payload.SelfPlayer.h,
                LocalizationService.Get("gameplay_statistic_last_hand", "My Last Game"),
                LocalizationService.Get("gameplay_statistic_hand_history_button", "View Previous Games"));
        }
        else if (currentView == View.Game)
        {

        }
        else if (currentView == View.PreviousGames)
        {
            // The cache is null while a request is pending, in which case ShowGamesList shows an
            // empty list.
            this.ShowGamesList(this.previous_histories_cache);
        }
    }

    #region

    public Text header_text;

    public GameObject game_details_root;
    public GameObject game_details_contentroot;

    public GameObject games_list_root;
    public GameObject games_list_contentroot;

    public GameObject no_record;

    public HandUI self_hand_ui;
    public HandUI other_hand_uitemplate;
    public Text game_details_button_text;

    public HandUI previous_game_template;

    public GameObject loading_card;

    List<HandUI> current_others_ui = new List<HandUI>();
    List<HandUI> current_previous_games_ui = new List<HandUI>();

    /// <summary>
    /// An empty id on the self entry p marks a missing hand, which shows the no-record card instead
    /// of details. Otherwise the self row is set without a click handler, and one row is cloned per
    /// competitor in comp after the old ones are cleared, so rows never accumulate.
    /// </summary>
    void ShowGameDetails(NineKPayload.HandHistory history, string header, string button)
    {
        this.games_list_root.SetActive(false);

        this.header_text.text = header;
        this.game_details_button_text.text = button;

        if (string.IsNullOrEmpty(history.p.id))
        {
            this.game_details_root.SetActive(false);
            this.no_record.SetActive(true);
            this.ClearGameDetails();
        }
        else
        {
            this.game_details_root.SetActive(true);
            this.no_record.SetActive(false);
            this.self_hand_ui.Set(control.GambitClient, history, history.p, onClick: null);

            this.ClearGameDetails();
            foreach (var ho in history.comp)
            {
                var others = Instantiate(this.other_hand_uitemplate, this.game_details_contentroot.transform);
                others.name = "Hand " + ho.id;
                others.gameObject.SetActive(true);
                others.Set(control.GambitClient, history, ho, null);

                this.current_others_ui.Add(others);
            }
        }
    }

    /// <summary>
    /// The list is rebuilt from scratch on every call. Each row gets OnHandClicked as its callback,
    /// so clicking opens that hand's details.
    /// </summary>
    void ShowGamesList(NineKPayload.HandHistory[] histories)
    {
        this.game_details_root.SetActive(false);

        this.games_list_root.SetActive(true);
        this.no_record.SetActive(false);

        this.header_text.text = LocalizationService.Get("gameplay_statistic_hand_history", "My Previous Games");

        this.ClearGamesList();

        if (histories == null)
        {
            return;
        }

        foreach (var his in histories)
        {
            var ui = Instantiate(this.previous_game_template, this.games_list_contentroot.transform);
            ui.name = "Previous Game";
            ui.gameObject.SetActive(true);
            ui.Set(control.GambitClient, his, his.p, this.OnHandClicked);

            this.current_previous_games_ui.Add(ui);
        }
    }

    /// <summary>
    /// Clones are destroyed through Unity's deferred Destroy, and the list is emptied at once, so
    /// new rows can be added in the same frame.
    /// </summary>
    void ClearGameDetails()
    {
        foreach (var ui in this.current_others_ui)
        {
            Destroy(ui.gameObject);
        }

        this.current_others_ui.Clear();
    }

    void ClearGamesList()
    {
        foreach (var ui in this.current_previous_games_ui)
        {
            Destroy(ui.gameObject);
        }

        this.current_previous_games_ui.Clear();
    }

    void OnHandClicked(NineKPayload.HandHistory history)
    {
        // Entering the Game view stops later Invalidate calls from overwriting the details.
        this.currentView = View.Game;
        this.ShowGameDetails(history, LocalizationService.Get("gameplay_statistic_hand_details", "Hand Details"), LocalizationService.Get("gameplay_statistic_return", "Back"));
    }

    #endregion

    #region buttons api


    /// <summary>
    /// Example: with a cache from gi 5 and a current gi of 5, the cache is reused. With a current
    /// gi of 6, the list and cache are cleared, the loading card is shown and "gethistories" is
    /// emitted, and the reply arrives in PayloadReceived. Invalidate runs either way, so the list
    /// shows at once, empty while loading.
    /// </summary>
    public void SeeMore_Click()
    {
        currentView = View.PreviousGames;
        if (this.control.Current != null && this.control.Current.gi != this.previous_histories_cache_gameindex)
        {
            this.ClearGamesList();
            this.previous_histories_cache = null;
            this.previous_histories_cache_gameindex = -1;

            this.loading_card.SetActive(true);
            this.control.GambitClient.MessengingDevice.EmitAction("gethistories");
        }

        this.Invalidate();
    }

    /// <summary>
    /// Returns to the last-game view and redraws it from the current payload.
    /// </summary>
    public void SeeMoreBack_Click()
    {
        currentView = View.LastGame;
        this.Invalidate();
    }

    /// <summary>
    /// Only hides the panel; OnEnable resets the view the next time it is shown.
    /// </summary>
    public void Close_Click()
    {
        this.gameObject.SetActive(false);
    }

    #endregion
}

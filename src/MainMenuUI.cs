/*
 * Drives the in-game menu, showing only the actions the current game state allows and carrying
 * them out. Awake hides the optional buttons, and each controller change recomputes their
 * visibility from the new payload. Buttons emit actions through the client's messaging device,
 * toggle auto play or manual reveal with a notification, open top-up or quit through the
 * controller, and then hide the menu. Auto play and manual reveal are linked: PostToggleCheck
 * makes the manual-reveal button non-interactable while auto play is on and warns when both are
 * on.
 */
using static API999K;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuUI : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
        // Every button except leave-table starts hidden until the first controller change decides
        // its visibility.
        this.menuStand.gameObject.SetActive(false);
        this.menuTopup.gameObject.SetActive(false);
        this.menuAutoPlay.gameObject.SetActive(false);
        this.menuManualReveal.gameObject.SetActive(false);
        this.menuDisbandTable.gameObject.SetActive(false);
        this.menuPlayOtherTable.gameObject.SetActive(false);

        this._controller = this.GetComponentInParent<NineKVisController>();
        this._controller.Changed += Control_Changed;

        // The indicator mirrors the stored auto-play state from the start, before any change
        // arrives.
        this.autoPlayIndicator.SetActive(_controller.GambitClient.AutoPlay.IsOn);
    }

    public Button menuStand;
    public Button menuTopup;
    public Button menuAutoPlay;
    public Button menuManualReveal;
    public Button menuDisbandTable;
    public Button menuPlayOtherTable;
    public Button menuLeaveTable;

    public Text autoPlayText;
    public Text manualRevealText;
    public GameObject autoPlayIndicator;

    public PreActionsUI preActionsUI;
    public TopUpUI topUp;

    NineKVisController _controller;

    /// <summary>
    /// Stand is shown when the self player hasn't quit and counts as a competitor. Auto play and
    /// manual reveal additionally require pokdeng gameplay. Disband needs admin, top-up needs a
    /// "topup" action offered to the self player, and play-other-table needs a seat. Labels are
    /// refreshed here without a notification.
    /// </summary>
    void Control_Changed(NineKPayload.Change change)
    {
        var after = change.after;

        var visibleStand = !after.SelfPlayer.quit && after.gs.IsCompetitor(after.SelfPlayerID, false);
        this.menuStand.gameObject.SetActive(visibleStand);
        this.menuAutoPlay.gameObject.SetActive(visibleStand && this._controller.GambitClient.Info.gameplay == RoomGamePlay.pokdeng);
        this.menuManualReveal.gameObject.SetActive(visibleStand && this._controller.GambitClient.Info.gameplay == RoomGamePlay.pokdeng);

        this.Update_AutoPlay_ButtonText(false);
        this.Update_ManualReveal_ButtonText(false);

        this.menuDisbandTable.gameObject.SetActive(after.IsSelfPlayerAdmin);
        this.menuTopup.gameObject.SetActive(after.SelfPlayer.FindAction("topup") != null);
        this.menuPlayOtherTable.gameObject.SetActive(after.SelfSittingSlot.HasValue);
    }

    /// <summary>
    /// The localized template receives s as "status", and the fallback English text already has s
    /// appended. When noti is true, the finished label is also shown as a notification.
    /// </summary>
    void Update_AutoPlay_ButtonText(bool noti = false)
    {
        var s = this._controller.GambitClient.AutoPlay.IsOn ? LocalizationService.Get("gameplay_action_autoplay_on", "On") : LocalizationService.Get("gameplay_action_autoplay_off", "Off");

        this.autoPlayText.text = LocalizationService.Get("gameplay_action_autoplay", "Auto Play : " + s, new string[] { "status", s });

        if (noti)
        {
            NotificationUI.Show(this.autoPlayText.text, 2.5f);
        }
    }

    void Update_ManualReveal_ButtonText(bool noti = false)
    {
        var s = ManualReveal.IsOn ? LocalizationService.Get("gameplay_action_manualreveal_on", "On") : LocalizationService.Get("gameplay_action_manualreveal_off", "Off");

        this.manualRevealText.text = LocalizationService.Get("gameplay_action_manualreveal", "Manual Reveal : " + s, new string[] { "status", s });

        if (noti)
        {
            NotificationUI.Show(this.manualRevealText.text, 2.5f);
        }
    }

    void Hide()
    {
        this.gameObject.SetActive(false);
    }

    #region buttons api

    public void Close_Click()
    {
        this.Hide();
    }

    public void Stand_Click()
    {
        this._controller.GambitClient.MessengingDevice.EmitAction("stand");
        this.Hide();
    }

    /// <summary>
    /// Opens the top-up panel first, then hides the menu.
    /// </summary>
    public void TopUp_Click()
    {
        this.topUp.Show();

        this.Hide();
    }

    public void DisbandTable_Click()
    {
        this._controller.GambitClient.MessengingDevice.EmitAction("disbandtable");
        this.Hide();
    }

    public void PlayOtherTable_Click()
    {
        // Quits while keeping the client and signalling leave, unlike the leave-table path, which
        // drops the client.
        this._controller.Quit(true, true);
        this.Hide();
    }

    /// <summary>
    /// Turning auto play on also toggles the pre-actions panel through ToggleHide. The menu is
    /// hidden before PostToggleCheck runs, so any warning appears with the menu closed.
    /// </summary>
    public void AutoPlay_Click()
    {
        this._controller.GambitClient.AutoPlay.IsOn = !this._controller.GambitClient.AutoPlay.IsOn;
        this.Update_AutoPlay_ButtonText(true);
        this.autoPlayIndicator.SetActive(_controller.GambitClient.AutoPlay.IsOn);
        if (this._controller.GambitClient.AutoPlay.IsOn)
        {
            this.preActionsUI.ToggleHide();
        }

        this.Hide();

        this.PostToggleCheck();
    }

    public void ManualReveal_Click()
    {
        // ManualReveal is static state shared beyond this menu.
        ManualReveal.IsOn = !ManualReveal.IsOn;
        this.Update_ManualReveal_ButtonText(true);

        this.Hide();
        this.PostToggleCheck();
    }

    /// <summary>
    /// Example: if manual reveal is on and auto play is then switched on, the manual-reveal button
    /// greys out and the warning is shown. Only the two toggle handlers call this, so interactable
    /// isn't set at startup.
    /// </summary>
    void PostToggleCheck()
    {
        this.menuManualReveal.interactable = !this._controller.GambitClient.AutoPlay.IsOn;
        if (this._controller.GambitClient.AutoPlay.IsOn && ManualReveal.IsOn)
        {
            NotificationUI.LocalizedShow("autoplay_warning", "Warning : Manual reveal is disabled when auto play is on");
        }
    }

    /// <summary>
    /// A confirmation is needed only when the player is seated and playing. Ok quits, dropping the
    /// client and signalling leave, and Cancel just hides the menu; any other dialog result leaves
    /// the menu open.
    /// </summary>
    public void LeaveTable_Click()
    {
        if (this._controller.GambitClient.MessengingDevice.ServerPayload.SelfSittingSlot.HasValue
            && this._controller.GambitClient.MessengingDevice.ServerPayload.SelfPlayerBase.IsPlaying)
        {
            var msg = LocalizationService.Get("gameplay_leaveconfirm", "Are you sure to quit this table you're playing?");
            var QuitText = LocalizationService.Get("gameplay_action_leave", "Quit");
            var CancelText = LocalizationService.Get("global_cancel", "Cancel");
            AppDialog.OkCancel(
                msg,
                callback: (dialog) =>
                {
                    if (dialog.DialogResult == AppDialog.Result.Ok)
                    {
                        this._controller.Quit(keepClient: false, signalLeave: true);
                        this.Hide();
                    }
                    else if (dialog.DialogResult == AppDialog.Result.Cancel)
                    {
                        this.Hide();
                    }
                },
                labels: new string[] { QuitText, CancelText });
        }
        else
        {

            // A player who is not seated, or seated but not playing, quits at once with no dialog.
            this._controller.Quit(keepClient: false, signalLeave: true);
            this.Hide();
        }
    }

    #endregion
}

/*
 * Manages the chip top-up panel and a low-chips dialog, both refreshed on each Changed event from
 * the parent NineKVisController once Init has subscribed. Each change reads the self player's
 * "topup" action and its "amount" and "amount_max" hints to size the slider, and opens or closes
 * the dialog from the player's insf flag. Confirming either the slider or the dialog emits a
 * "topup" action through the client's messaging device.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopUpUI : MonoBehaviour
{
    public Slider slider;
    public Text valueText;
    public Text availableText;
    public Text pendingText;
    public Button confirm;

    private NineKVisController _controller;
    private AppDialog quickTopupDialog;

    public void Init()
    {
        _controller = GetComponentInParent<NineKVisController>();
        _controller.Changed += Control_Changed;
    }

    private void Control_Changed(NineKPayload.Change change)
    {
        NineKPayload after = change.after;
        GambitPayload.ServerPayload_Action topupAction = after.SelfPlayer.FindAction("topup");
        bool insf = after.SelfPlayer.Exists && after.SelfPlayer.insf;

        // A dialog left open after insf clears is closed, so a stale prompt does not linger.
        if (quickTopupDialog != null && !insf)
        {
            quickTopupDialog.Close();
            quickTopupDialog = null;
        }

        if (topupAction == null) 
        {
            Hide();
            return;
        }

        // The "amount" hint doubles as the slider minimum and the fixed quick top-up amount.
        int min, max;
        const string hint_amount = "amount";
        const string hint_amount_max = "amount_max";
        if (!topupAction.FindHintInt(hint_amount, out min) || !topupAction.FindHintInt(hint_amount_max, out max))
        {
            Debug.LogWarning("no topup hint");
            Hide();
            return;
        }

        // Only one dialog at a time; the reference is cleared in the callback and when insf
        // clears, which lets a later change reopen it.
        if (insf && quickTopupDialog == null)
        {
            string messageText = LocalizationService.Get("lowchips_warning", "Your buy-in chips is running low. Please topup to continue playing in the next game.");
            string topupText = LocalizationService.Get("lowchips_topup", "Add " + min + " chips", new string[] { "chips", min.ToString() });
            string giveup = LocalizationService.Get("lowchips_giveup", "Give up seat");
            quickTopupDialog = AppDialog.OkCancel(
                messageText,
                result =>
                {
                    if (result.DialogResult == AppDialog.Result.Ok)
                    {
                        _controller.GambitClient.MessengingDevice.EmitAction("topup", min, "topup_amount");
                    }
                    else if (result.DialogResult == AppDialog.Result.Cancel)
                    {
                        _controller.GambitClient.MessengingDevice.EmitAction("stand");
                    }
                    quickTopupDialog = null;
                },
                topupText,
                giveup
            );
        }

        // Pending top-up is subtracted from the cap, e.g. amount_max 1000 with 300 pending leaves
        // 700 as the slider maximum.
        int pending = after.SelfPlayer.tp.amo;
        int avilable_max = max - pending;

        availableText.text = avilable_max.ToString();
        pendingText.text = pending.ToString() + " " + LocalizationService.Get("clubscene_admin_pending_topup", "pending top up.");

        slider.minValue = min;
        slider.maxValue = avilable_max;
    }

    public void SliderValueChange(float value)
    {
        confirm.interactable = value > 0;
        valueText.text = value.ToString();
    }

    public void Confirm_Click()
    {
        // The float slider value is truncated to whole chips before sending.
        _controller.GambitClient.MessengingDevice.EmitAction("topup", (int)slider.value, "topup_amount");
        slider.value = 0;
        Hide();
    }

    public void Show()
    {
        slider.value = 0;
        // Confirm starts disabled until SliderValueChange sees a value above zero.
        confirm.interactable = false;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Close_Click()
    {
        Hide();
    }
}

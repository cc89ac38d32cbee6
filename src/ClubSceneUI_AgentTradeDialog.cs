/*
 * Takes an amount to move chips between the club and one agent. Show records the calling agent
 * dialog, the scene, the direction, the agent id and the agent's chip balance, then activates the
 * dialog and labels it. Send-out shows the club's chips; claim-back shows the agent's. Confirm
 * checks the amount against that balance before calling the scene. On success the dialog closes
 * and both the counter dialog and the agent dialog reload their trade records.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_AgentTradeDialog : MonoBehaviour
{
    public Text header_Text;
    public Text hint_Text;
    public Text chip_Text;
    public InputField amount_Input;

    public ClubSceneUI_CounterDialog counterDialog;

    private ClubSceneUI_AgentDialog agentDialog;
    private ClubScene clubScene;
    private string agent_id;
    private int agent_club_chip;
    private View _view;

    public enum View
    {
        SendOut,
        ClaimBack
    }

    public void Show(ClubSceneUI_AgentDialog agentDialog,
        ClubScene clubScene, View view, string agent_id,
        string agent_name, int agent_club_chip)

    {
        this.agentDialog = agentDialog;
        this.clubScene = clubScene;
        this._view = view;
        this.agent_id = agent_id;
        this.agent_club_chip = agent_club_chip;
        // Activation runs OnEnable here, which clears the amount and schedules focus before the
        // labels are written.
        gameObject.SetActive(true);

        if (view == View.SendOut)
        {
            header_Text.text = LocalizationService.Get("clubscene_counter_sendout", "Send Out");
            hint_Text.text = LocalizationService.Get("clubscene_counter_hintsendout", "Club: ", "chips", string.Empty);
            chip_Text.text = clubScene.club.chip.ToString();
        }
        else if (view == View.ClaimBack)
        {
            header_Text.text = LocalizationService.Get("clubscene_counter_claimback", "Claim Back");
            hint_Text.text = LocalizationService.Get("clubscene_counter_hintclaimback", agent_name + ": ", "name", agent_name, "chips", string.Empty);
            // Claim-back shows the balance captured at Show, not a fresh value from the club.
            chip_Text.text = agent_club_chip.ToString();
        }
    }

    private void OnEnable()
    {
        amount_Input.text = null;
        // Focus is deferred to the end of the current frame, after the activation that triggered
        // OnEnable has finished.
        StartCoroutine(ActivateInputField());
    }
    IEnumerator ActivateInputField()
    {
        yield return new WaitForEndOfFrame();
        amount_Input.ActivateInputField();
    }

    public void ButtonClicked_Confirm()
    {
        int amount;
        // Input must parse as an int and be positive: "0", "-5", "abc", empty text or a value
        // beyond int range all show the invalid-amount notice.
        if (int.TryParse(amount_Input.text, out amount) && amount > 0)
        {
            if (_view == View.SendOut)
            {
                // Only amounts above the balance are refused, e.g. with 100 club chips, 100 is
                // sent and 150 is rejected.
                if (amount > clubScene.club.chip)
                {
                    NotificationUI.LocalizedShow("clubscene_counter_notenoughchip", "Not enough chip");
                    return;
                }

                clubScene.SendoutAgent(
                agent_id,
                amount,
                success =>
                {
                    TradeSuccess();
                },
                fail =>
                {
                    TradeFail();
                });
            }
            else if (_view == View.ClaimBack)
            {
                // Checked against the chip value passed to Show, which is not refreshed while the
                // dialog stays open.
                if (amount > agent_club_chip)
                {
                    NotificationUI.LocalizedShow("clubscene_counter_notenoughchip", "Not enough chip");
                    return;
                }

                clubScene.ClaimbackAgent(
                    agent_id,
                    amount,
                    success =>
                    {
                        TradeSuccess();
                    },
                    fail =>
                    {
                        TradeFail();
                    });
            }
        }
        else
        {
            NotificationUI.LocalizedShow("clubscene_counter_invalidamount", "Invalid amount");
        }
    }

    private void TradeSuccess()
    {
        gameObject.SetActive(false);
        // Both trade-record views are refreshed so the new trade appears in each list.
        counterDialog.InvalidateTradeRecords();
        agentDialog.ReloadTradeRecords();
    }

    private void TradeFail()
    {
        // Failure only closes the dialog; no notice is shown here.
        gameObject.SetActive(false);
    }
}

/*
 * Shows the current user's agent fee totals. Each enable resets the panel to its main sub-dialog
 * and fills the three fee fields. The user's agent detail is fetched from the scene once, and that
 * reply is reused afterwards.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_AgentAdminDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog, ClubSceneUI.ISubUI
{
    public Text clubChips_Text;

    public Text fee_total;
    public Text fee_lastweek;
    public Text fee_thisweek;

    public GameObject mainDialog;
    public GameObject creditLogDialog;

    public void Invalidate()
    {
        clubChips_Text.text = clubScene.AbstractClubChips.ToString();
    }

    /// <summary>
    /// Set only after a successful fetch and never cleared in this class, so later openings show
    /// the first reply's figures.
    /// </summary>
    private API999K.GetAgentDetailResponse cache_agent_detail;

    public void OnEnable()
    {
        mainDialog.SetActive(true);
        creditLogDialog.SetActive(false);

        if (cache_agent_detail != null)
        {
            OnSuccess(cache_agent_detail);
        }
        else
        {
            clubScene.GetAgentDetail(
                Local.Cache.user.id,
                success =>
                {
                    cache_agent_detail = success;
                    OnSuccess(success);
                },
                error =>
                {
                    // A failed fetch closes the panel instead of leaving the fee fields unset.
                    gameObject.SetActive(false);
                });
        }
    }

    private void OnSuccess(API999K.GetAgentDetailResponse response)
    {
        // Two fixed decimals, e.g. a sum of 5 shows as 5.00.
        fee_total.text = response.agent_detail.total.sumRake.ToString("0.00");
        fee_lastweek.text = response.agent_detail.lastWeek.sumRake.ToString("0.00");
        fee_thisweek.text = response.agent_detail.thisWeek.sumRake.ToString("0.00");
    }

    private void OnFail(RESTHub.RESTError error)
    {
        fee_total.text = "-";
        fee_lastweek.text = "-";
        fee_thisweek.text = "-";
    }
}

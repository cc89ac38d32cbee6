/*
 * Shows fee and winnings figures for one agent. Show stores the agent id and activates the object.
 * OnEnable then reuses the cached reply if it is for that agent, or otherwise fetches that agent's
 * detail from the scene. OnSuccess writes the total, last-week and this-week values.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_AgentDetailDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog, ClubSceneUI.ISubUI
{
    public Text fee_total;
    public Text fee_lastweek;
    public Text fee_thisweek;

    public Text winnings_total;
    public Text winnings_lastweek;
    public Text winnings_thisweek;

    private string agent_id;
    
    public void Show(string agent_id)
    {
        // Must be set before activation, because OnEnable reads agent_id to choose between the
        // cache and a fetch.
        this.agent_id = agent_id;

        gameObject.SetActive(true);
    }

    public void Invalidate()
    {

    }

    private API999K.GetAgentDetailResponse cache_agent_detail;

    public void OnEnable()
    {
        if (cache_agent_detail != null &&
            cache_agent_detail.agent.id == agent_id)
        {
            OnSuccess(cache_agent_detail);
        }
        else
        {
            // Cleared so that, if this fetch fails, the next opening cannot reuse another agent's
            // figures.
            cache_agent_detail = null;

            clubScene.GetAgentDetail(
                agent_id,
                success =>
                {
                    // A late reply for an agent no longer shown is dropped.
                    if (success.agent.id != agent_id)
                        return;
                    cache_agent_detail = success;
                    OnSuccess(success);
                },
                error =>
                {
                    // On failure the dialog simply closes.
                    gameObject.SetActive(false);
                });
        }
    }

    private void OnSuccess(API999K.GetAgentDetailResponse response)
    {
        // Fees use two fixed decimals, e.g. 5 shows as 5.00; the winnings below use the default
        // number format.
        fee_total.text = response.agent_detail.total.sumRake.ToString("0.00");
        fee_lastweek.text = response.agent_detail.lastWeek.sumRake.ToString("0.00");
        fee_thisweek.text = response.agent_detail.thisWeek.sumRake.ToString("0.00");

        winnings_total.text = response.agent_detail.total.sumWin.ToString();
        winnings_lastweek.text = response.agent_detail.lastWeek.sumWin.ToString();
        winnings_thisweek.text = response.agent_detail.thisWeek.sumWin.ToString();
    }
}

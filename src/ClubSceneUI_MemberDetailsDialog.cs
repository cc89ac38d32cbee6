/*
 * Shows one club member's profile and stats, and lets the club owner switch that member's role
 * between member and agent. Show stores the member id, loads the avatar, activates the panel and
 * calls Invalidate. Invalidate picks a layout from who is viewing whom, fills the stats and sets
 * the role toggles to the stored role. Each role toggle asks for confirmation, calls the demote or
 * promote API, stores the response and resets the toggles. The agent handler prompts only when
 * neither the stored role nor the role last set explicitly is Agent, and opens the agent dialog
 * when an existing agent's toggle is turned on again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_MemberDetailsDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog
{
    public FakeAvatar avatar;
    public DynamicLayout dynamicLayout;
    public GameObject confirmDelete;
    public Text name_Text;
    public Text id_Text;
    public Text stat_hands_Text;
    public Text stat_rake_Text;
    public Text stat_claimback_Text;
    public Text stat_buyin_Text;
    public Text stat_winnings_Text;

    public ToggleGroup roleToggleGroup;
    public Toggle roleToggle_member;
    public Toggle roleToggle_agent;

    public ClubSceneUI_AgentDialog agentDialog;

    public ClubSceneUI_AgentDetailDialog agentDetailDialog;
    public Text upline_name_Text;

    /// <summary>
    /// The role last applied by SetRoleToggleExplicit; RoleSelected_Agent skips its prompt while
    /// this is Agent.
    /// </summary>
    Local.State.Club.Member.Type explicitRoleToggle;

    string currentMemberId;

    public void Show(string memberId)
    {
        currentMemberId = memberId;
        // The avatar is reset to the guest texture before the member's avatar is loaded.
        avatar.SetDefaultGuestTexture();
        avatar.LoadAvatar(club.FindMember(memberId));
        // Activating the panel runs OnEnable, which clears the role toggles, before Invalidate
        // sets them to the member's role.
        gameObject.SetActive(true);
        confirmDelete.SetActive(false);
        Invalidate();
    }

    void OnEnable()
    {
        SetRoleToggleExplicit(Local.State.Club.Member.Type.None);
    }

    /// <summary>
    /// The isOn value seen by the previous RoleSelected_Agent call, used to notice the agent toggle
    /// being turned on again.
    /// </summary>
    bool roletoggle_agent_previous_on;

    void SetRoleToggleExplicit(Local.State.Club.Member.Type memberType)
    {
        // Every toggle is turned off first and at most one is turned on, so None leaves both off.
        // Setting isOn raises the toggles' value-changed events, which reach the RoleSelected
        // handlers.
        roleToggleGroup.SetAllTogglesOff();

        roleToggle_member.isOn = (memberType == Local.State.Club.Member.Type.Member);
        roleToggle_agent.isOn = (memberType == Local.State.Club.Member.Type.Agent);
        explicitRoleToggle = memberType;
    }

    public void Invalidate()
    {
        // The panel closes when there is no id or the member is no longer in the club.
        if (string.IsNullOrEmpty(currentMemberId))
        {
            gameObject.SetActive(false);
            return;
        }

        var member = club.FindMember(currentMemberId);
        if (member == null)
        {
            gameObject.SetActive(false);
            return;
        }

        Local.State.Club.Member.Type memberType = club.GetMemberType(currentMemberId);

        if (currentMemberId == Local.Cache.user.id)
        {
            // Looking at myself
            dynamicLayout.Apply("self");
        }
        else if (memberType == Local.State.Club.Member.Type.Downline)
        {
            var parent_agent = club.FindMember(member.parent_agent_id);

            // The upline shows "-" when the parent agent is not found in the club.
            upline_name_Text.text = parent_agent != null ? parent_agent.display_name : "-";

            dynamicLayout.Apply("other_downline");
        }
        else if (club.owner_id == Local.Cache.user.id)
        {
            // Looking at someone else as admin
            if (memberType == Local.State.Club.Member.Type.Agent)
            {
                dynamicLayout.Apply("other_agent");
            }
            else
            {
                dynamicLayout.Apply("other_member");
            }
        }
        else
        {
            // Looking at someone else as member or agent
            dynamicLayout.Apply("self");
        }

        name_Text.text = member.display_name;
        id_Text.text = "ID: " + member.alt_id;
        // Rake keeps up to two decimals: 3.5 shows as "3.5" and 3.456 as "3.46".
        stat_rake_Text.text = member.stat.rake.ToString("0.##");
        stat_hands_Text.text = member.stat.hand.ToString();

        int buyin = member.stat.GetSumBuyin();
        // Winnings and claimback are cast to int, which drops any fraction toward zero.
        int winning = (int)member.stat.GetSumWinlossAmount();
        int claimback = (int)member.stat.GetSumClaimback();
        stat_buyin_Text.text = buyin.ToString();
        stat_winnings_Text.text = winning.ToString();
        stat_claimback_Text.text = claimback.ToString();

        SetRoleToggleExplicit(memberType);
    }

    public void ButtonClicked_AgentDetail()
    {
        agentDetailDialog.Show(currentMemberId);
    }

    public void ConfirmDeleteMember()
    {
        // The panel closes whether the deletion succeeds or fails.
        clubScene.DeleteMember(currentMemberId,
            success =>
            {
                gameObject.SetActive(false);
            },
            error =>
            {
                gameObject.SetActive(false);
            });
    }

    public void RoleSelected_Member(bool isOn)
    {
        if (isOn)
        {
            // The role is read before the prompt so that the error and cancel paths can restore
            // the toggles to it.
            Local.State.Club.Member.Type memberType = club.GetMemberType(currentMemberId);
            // No prompt appears when the member already holds the member role.
            if (memberType != Local.State.Club.Member.Type.Member)
            {
                AppDialog.OkCancel("Set role to member?", result =>
                {
                    if (result.DialogResult == AppDialog.Result.Ok)
                    {
                        LoadingUI.Show();

                        API999K.DegradeAgentRequest request = new API999K.DegradeAgentRequest();
                        request.agent_id = currentMemberId;
                        API999K.DegradeAgent(request, clubid, Local.Cache.user.access_token,
                            error =>
                            {
                                LoadingUI.Hide();
                                // The toggles go back to the stored role, which did not change.
                                NotificationUI.Show(error.errorMessage, 2.5f);
                                SetRoleToggleExplicit(memberType);
                            },
                            response =>
                            {
                                // The response is stored locally before the toggles are set to
                                // Member.
                                Local.Store(response);
                                LoadingUI.Hide();
                                NotificationUI.Show(response.agent.display_name + " is no longer an agent", 2.5f);

                                SetRoleToggleExplicit(Local.State.Club.Member.Type.Member);
                            });
                    }
                    else
                    {
                        SetRoleToggleExplicit(memberType);
                    }
                });
            }
        }
    }

    public void RoleSelected_Agent(bool isOn)
    {
        if (isOn)
        {
            Local.State.Club.Member.Type memberType = club.GetMemberType(currentMemberId);
            // The prompt appears only when the stored role is not Agent and the toggles were not
            // already set to Agent explicitly.
            if (memberType != Local.State.Club.Member.Type.Agent && explicitRoleToggle != Local.State.Club.Member.Type.Agent)
            {
                AppDialog.OkCancel("Set role to agent?", result =>
                {
                    if (result.DialogResult == AppDialog.Result.Ok)
                    {
                        LoadingUI.Show();

                        API999K.PromoteAgentRequest request = new API999K.PromoteAgentRequest();
                        request.member_id = currentMemberId;

                        API999K.PromoteAgent(request, clubid, Local.Cache.user.access_token,
                            error =>
                            {
                                LoadingUI.Hide();
                                NotificationUI.Show(error.errorMessage, 2.5f);
                                // On an API error the toggles go back to the role that was read
                                // before the prompt.
                                SetRoleToggleExplicit(memberType);
                            },
                            response =>
                            {
                                Local.Store(response);
                                LoadingUI.Hide();
                                NotificationUI.Show(response.agent.display_name + " is now an agent", 2.5f);

                                // The toggles are set to Agent only after the response has been
                                // stored.
                                SetRoleToggleExplicit(Local.State.Club.Member.Type.Agent);
                            });
                    }
                    else
                    {
                        SetRoleToggleExplicit(memberType);
                    }
                });
            }
            else if (memberType == Local.State.Club.Member.Type.Agent && roletoggle_agent_previous_on)
            {
                // Already an agent, just click the toggle again
                agentDialog.Show(currentMemberId);
            }
        }

        // This is recorded on every call, whether the toggle turned on or off.
        roletoggle_agent_previous_on = isOn;
    }
}

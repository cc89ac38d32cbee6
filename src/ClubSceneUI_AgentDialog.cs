/*
 * Manages one agent's downlines and credit. Show stores the agent id, builds the loading queue
 * through Invalidate and activates the object; OnEnable then resets the tab toggles to the
 * select-downline view. Each view switch or refresh does one of two things. It either adds sorted
 * club members to the loading queue, whose Process runs every Update, or hands the list to a
 * transaction-log helper for trade records. The ticked toggles are compared with the agent's
 * current downlines to request changes, and send-out and claim-back open the trade dialog. Refresh
 * and the view, trade and confirm buttons first check the agent is still in the club.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_AgentDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog, ClubSceneUI.ISubUI
{
    public DynamicLayout dynamicLayout;
    public RectTransform membersScrollView_contentRoot;
    public GameObject loadingTradeRecords;
    public GameObject seeMore;
    public ClubSceneUI_MemberItem memberItem_template;
    public Dropdown memberSortDropdown;
    public InputField search_Input;

    public Text memberCount_Text;
    public ClubSceneUI_AgentTradeDialog agentTradeDialog;

    public Toggle selectDownline_toggle;
    public Toggle grantCredit_toggle;
    public Toggle currentDownline_toggle;

    private ClubScene_MemberSortingHelper msHelper;
    /// <summary>
    /// Created at runtime by Invalidate rather than assigned in the inspector.
    /// </summary>
    [HideInInspector]
    public LoadingQueue loadingQueue;
    /// <summary>
    /// Assigned by Show for the agent being displayed; the grant-credit view and the see-more
    /// button use it.
    /// </summary>
    [HideInInspector]
    public ClubScene_TransactionLogHelper tsLogHelper;
    public AvatarVisibilityDetector avatarVisibilityDetector;
    private string currentAgentId;
    private ClubSceneUI_MemberItem.View _memberView = ClubSceneUI_MemberItem.View.SelectDownline;

    private void Awake()
    {
        memberItem_template.gameObject.SetActive(false);
        memberItem_template.gameObject.tag = "template";
        loadingTradeRecords.SetActive(false);

        msHelper = new ClubScene_MemberSortingHelper(memberSortDropdown);
        // Paired with the unsubscribe in OnDestroy, so the handler is registered for the object's
        // whole lifetime.
        Local.OnChange += Local_OnChange;
    }

    private void OnEnable()
    {
        selectDownline_toggle.isOn = true;
        grantCredit_toggle.isOn = false;
        currentDownline_toggle.isOn = false;
        // Switch clears the search, scrolls to the top and rebuilds the list; the select-downline
        // view does not touch tsLogHelper.
        Switch(ClubSceneUI_MemberItem.View.SelectDownline);
    }

    /// <summary>
    /// Show builds the queue, then activates the object, which runs OnEnable and Refresh before
    /// tsLogHelper is replaced here.
    /// </summary>
    public void Show(string agentId) {
        currentAgentId = agentId;
        Invalidate();
        gameObject.SetActive(true);

        // The helper receives the loadingQueue that Invalidate built above.
        tsLogHelper = new ClubScene_TransactionLogHelper(
            clubScene,
            loadingTradeRecords,
            seeMore,
            loadingQueue,
            agentId);
        // The queue already exists by now, so this call builds nothing new.
        Invalidate();
    }

    private void OnDestroy()
    {
        Local.OnChange -= Local_OnChange;

        // Clearing releases queued work before the reference is dropped; Update skips a null
        // queue.
        if (loadingQueue != null)
        {
            loadingQueue.Clear();
            loadingQueue = null;
        }
    }

    private void Local_OnChange(Local.Change change)
    {
    }

    private void ClearItems()
    {
        loadingQueue.additionalItemOffset = 0;
        loadingQueue.Clear();

        loadingTradeRecords.SetActive(false);
        seeMore.SetActive(false);
        avatarVisibilityDetector.Clear();

        for (int i = 0; i < membersScrollView_contentRoot.childCount; i++)
        {
            var child = membersScrollView_contentRoot.GetChild(i);
            if (child == memberItem_template.transform ||
                child == loadingTradeRecords.transform ||
                child == seeMore.transform)
                continue;

            Destroy(child.gameObject);
        }
    }

    private int UpdateMembers(Local.State.Club.Member[] members)
    {
        // The list is emptied first, so the returned count covers only members queued for the
        // current view.
        ClearItems();

        if (members == null || members.Length == 0)
        {
            return 0;
        }

        // Sorting a copy leaves the club's own members array in its original order.
        var sortedMembers = new List<Local.State.Club.Member>(members);
        msHelper.Sort(sortedMembers);

        int count = 0;
            
        foreach (var member in sortedMembers)
        {
            // Select view lists plain members plus this agent's downlines. E.g. with agent A,
            // member X (Member) and Y (A's downline) are queued, and Z (B's downline) is skipped.
            // Current view keeps only A's downlines. Any other view queues nothing and returns 0.
            if (_memberView == ClubSceneUI_MemberItem.View.SelectDownline) {
                if (club.GetMemberType(member.id) == Local.State.Club.Member.Type.Member)
                {
                    loadingQueue.Add(member);
                    count++;
                }
                else if (club.GetMemberType(member.id) == Local.State.Club.Member.Type.Downline && member.parent_agent_id == currentAgentId)
                {
                    loadingQueue.Add(member);
                    count++;
                }   
            }
            else if (_memberView == ClubSceneUI_MemberItem.View.CurrentDownline)
            {
                if ( club.GetMemberType(member.id) == Local.State.Club.Member.Type.Downline && member.parent_agent_id == currentAgentId)
                {
                    loadingQueue.Add(member);
                    count++;
                }
            }
        }

        return count;
    }

    public ClubSceneUI_MemberItem CreateAndAppendMemberItem(Local.State.Club.Member member)
    {
        var item = Instantiate(memberItem_template, membersScrollView_contentRoot.transform, false);
        item.gameObject.SetActive(true);
        item.gameObject.tag = "Untagged";

        item.Init(
            clubScene,
            _memberView,
            OnMemberClicked,
            member.id,
            member.display_name,
            member.alt_id,
            member.chip,
            null, null);
        // Shows the value matching the active sort on each new item.
        item.SelectSortValue(msHelper.CurrentSorting);

        // Registered items are dropped again by avatarVisibilityDetector.Clear in ClearItems.
        avatarVisibilityDetector.Register(item);

        // This agent's existing downlines start ticked, so the toggle states read on confirm begin
        // equal to the current membership.
        if (club.GetMemberType(member.id) == Local.State.Club.Member.Type.Downline && member.parent_agent_id == currentAgentId)
        {
            item.counterTrade_toggle.isOn = true;
        }

        return item;
    }

    private ClubSceneUI_MemberItem CreateTradeRecordItem(ref API999K.GetTradeRecordsResponse.TradeRecord tradeRecord)
    {
        var item = Instantiate(memberItem_template, membersScrollView_contentRoot.transform, false);
        item.gameObject.SetActive(true);
        item.gameObject.tag = "Untagged";

        item.InitTradeRecord(
            clubScene,
            ref tradeRecord,
            "grant_agent_credit");
        return item;
    }

    private void OnMemberClicked(ClubSceneUI_MemberItem memberItem)
    {
    }

    public void Invalidate()
    {
        // Builds the queue only once, with member and trade-record factories, so repeated calls
        // are harmless.
        if (loadingQueue == null) {
            loadingQueue = new LoadingQueue(
                membersScrollView_contentRoot,
                CreateAndAppendMemberItem,
                CreateTradeRecordItem);
        }
    }

    private void Switch(ClubSceneUI_MemberItem.View memberView)
    {
        _memberView = memberView;
        search_Input.text = null;

        // Scrolls the list back to the top before rebuilding it.
        membersScrollView_contentRoot.anchoredPosition = Vector2.zero;
        Refresh();
    }

    private void Refresh() {
        // If the agent has left the club, ValidateAgent has already closed the dialog and nothing
        // is rebuilt.
        var member = ValidateAgent();
        if (member == null)
        {
            return;
        }

        if (_memberView == ClubSceneUI_MemberItem.View.SelectDownline)
        {
            dynamicLayout.Apply("select_downline");
            // The select view shows an instruction instead of a count, so its return value is
            // ignored.
            memberCount_Text.text = "Please tick the players recruited by the agent";
            UpdateMembers(club.members);
        }
        else if (_memberView == ClubSceneUI_MemberItem.View.CurrentDownline)
        {
            dynamicLayout.Apply("current_downline");
            int count = UpdateMembers(club.members);
            // Localized count text with "Member: " plus the count as fallback, e.g. 7 downlines
            // gives "Member: 7".
            memberCount_Text.text = LocalizationService.Get("clubscene_member_membercount", "Member: " + count, "count", count.ToString());
        }
        else if (_memberView == ClubSceneUI_MemberItem.View.GrantAgentCredit)
        {
            dynamicLayout.Apply("grant_downline_credit");
            memberCount_Text.text = "Grant send out limit to the agent";

            ClearItems();

            // Relies on tsLogHelper, which Show assigns for this agent.
            tsLogHelper.LoadOrRestore();
        }
    }

    /// <summary>
    /// Called by the trade dialog after a successful trade: the helper's records are invalidated
    /// first, then the current view is rebuilt.
    /// </summary>
    public void ReloadTradeRecords()
    {
        if (tsLogHelper != null)
        {
            tsLogHelper.InvalidateTradeRecords();
        }
        Refresh();
    }

    private void Update()
    {
        if (loadingQueue != null) {
            loadingQueue.Process();
        }
    }

    public void MemberSortDropdownChanged(int index)
    {
        // Reads the dropdown's current value to index the sort table, then rebuilds the list in
        // the new order.
        msHelper.CurrentSorting = ClubScene_MemberSortingHelper.sorts[memberSortDropdown.value];

        Refresh();
    }

    public void Filter(string filter)
    {
        var member = ValidateAgent();
        if (member != null && loadingQueue != null)
        {
            // Filtering goes through the queue, using the predicate below.
            loadingQueue.Filter(filter, FilterAlgorithm);
        }
    }

    private bool FilterAlgorithm(string filter, Local.State.Club.Member member)
    {
        bool match = false;

        // The display name is lowercased and stripped of spaces before matching; the filter itself
        // and alt_id are used as passed. E.g. "John Doe" matches "johndoe" and "hnd".
        if (member.display_name.ToLower().Replace(" ", string.Empty).Contains(filter))
        {
            match = true;
        }

        if (member.alt_id.Contains(filter))
        {
            match = true;
        }

        return match;
    }

    public void ButtonClicked_View_SelectDownline()
    {
        var agent = ValidateAgent();
        // A tap on the view already shown does nothing, so the list is not rebuilt needlessly.
        if (agent != null && _memberView != ClubSceneUI_MemberItem.View.SelectDownline) {
            Switch(ClubSceneUI_MemberItem.View.SelectDownline);
        }
    }

    public void ButtonClicked_View_GrantDownlineCredit()
    {
        var agent = ValidateAgent();
        if (agent != null && _memberView != ClubSceneUI_MemberItem.View.GrantAgentCredit)
        {
            Switch(ClubSceneUI_MemberItem.View.GrantAgentCredit);
        }
    }

    public void ButtonClicked_View_CurrentDownline()
    {
        var agent = ValidateAgent();
        if (agent != null && _memberView != ClubSceneUI_MemberItem.View.CurrentDownline)
        {
            Switch(ClubSceneUI_MemberItem.View.CurrentDownline);
        }
    }

    public void ButtonClicked_SendOut()
    {
        var agent = ValidateAgent();
        if (agent != null)
        {
            // The agent's current club_chip is passed so the trade dialog can check claim-backs
            // against it.
            agentTradeDialog.Show(
                this,
                clubScene,
                ClubSceneUI_AgentTradeDialog.View.SendOut,
                currentAgentId,
                agent.display_name,
                agent.club_chip);
        }
    }

    public void ButtonClicked_ClaimBack()
    {
        var agent = ValidateAgent();
        if (agent != null)
        {
            agentTradeDialog.Show(
                this,
                clubScene,
                ClubSceneUI_AgentTradeDialog.View.ClaimBack,
                currentAgentId,
                agent.display_name,
                agent.club_chip);
        }
    }

    public void ButtonClicked_SeeMore()
    {
        tsLogHelper.TrySeeMore();
    }

    public void ButtonClicked_ConfirmDownlinesChange()
    {
        var agent = ValidateAgent();
        if (agent == null)
        {
            return;
        }

        // If no downline set can be read for the agent, the change is abandoned.
        var currentDownLineIds = club.GetDownlineIds(currentAgentId);
        if (currentDownLineIds == null)
        {
            return;
        }

        List<string> downlineWillAdd = new List<string>();
        List<string> downlineWillRemove = new List<string>();

        // Each loaded item is compared with the current set: ticked but absent is added, unticked
        // but present is removed, and unchanged items are skipped. E.g. set {Y}, Y unticked and X
        // ticked gives add [X], remove [Y].
        for (int i = 0; i < membersScrollView_contentRoot.childCount; i++)
        {
            var child = membersScrollView_contentRoot.GetChild(i);
            if (child == memberItem_template.transform ||
                child == loadingTradeRecords.transform ||
                child == seeMore.transform)
                continue;

            var itemUiScript = child.GetComponent<ClubSceneUI_MemberItem>();
            bool isSelected = itemUiScript.counterTrade_toggle.isOn;

            if (!currentDownLineIds.Contains(itemUiScript.member_id) && isSelected)
            {
                downlineWillAdd.Add(itemUiScript.member_id);
            }
            else if (currentDownLineIds.Contains(itemUiScript.member_id) && !isSelected)
            {
                downlineWillRemove.Add(itemUiScript.member_id);
            }
        }

        // Nothing changed, so no request is sent.
        if (downlineWillAdd.Count == 0 && downlineWillRemove.Count == 0)
        {
            return;
        }

        clubScene.ChangeDownlines(
            currentAgentId,
            downlineWillAdd.ToArray(),
            downlineWillRemove.ToArray(),
            success => {
            },
            error => {
            });
    }

    /// <summary>
    /// Closes the dialog when the agent is no longer found, so callers that stop on null leave it
    /// hidden.
    /// </summary>
    private Local.State.Club.Member ValidateAgent()
    {
        var agent = club.FindMember(currentAgentId);
        if (agent == null)
        {
            gameObject.SetActive(false);
            return null;
        }

        return agent;
    }
}

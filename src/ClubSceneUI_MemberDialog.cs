/*
 * Shows the club's member list for the current club view, with separate tabs for members and
 * pending applicants in the admin view. Switch picks a layout and a source array. UpdateMembers
 * then clears the rows, sorts a copy of the array and queues the members into loadingQueue, which
 * builds rows through CreateAndAppendMemberItem when Update calls Process each frame.
 * Local.OnChange events either patch single rows or rebuild the whole list, and the sort dropdown
 * and tab buttons re-run Switch. _memberView is shared state that every one of these paths reads
 * to decide which list is live.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static API999K;
using static ClubSceneUI;
using static Local.State.Club;

public class ClubSceneUI_MemberDialog : ClubSceneUI.SubUI, IDialog
{
    public Text memberCount_Text;
    public DynamicLayout dynamicLayout;
    public RectTransform membersScrollView_contentRoot;
    public ClubSceneUI_MemberItem memberItem_template;
    public ClubSceneUI_MemberDetailsDialog memberDetailsDialog;
    public Dropdown memberSortDropdown;
    public GameObject loadingClubMembers;

    public InputField search_Input;
    public LoadingQueue loadingQueue;
    public AvatarVisibilityDetector avatarVisibilityDetector;
    public Toggle memberButton;
    public Toggle newMemberButton;

    /// <summary>
    /// Current tab. Switch sets it before rebuilding, and CreateAndAppendMemberItem passes it to
    /// each new row, so it must be set before rows are queued.
    /// </summary>
    private ClubSceneUI_MemberItem.View _memberView;
    private ClubScene_MemberSortingHelper msHelper;
    
    void Awake()
    {
        memberItem_template.gameObject.SetActive(false);
        memberItem_template.gameObject.tag = "template";
        loadingClubMembers.SetActive(false);
        msHelper = new ClubScene_MemberSortingHelper(memberSortDropdown);
        // The subscription lasts for the component's lifetime and is removed only in OnDestroy, so
        // change events arrive even while the dialog is disabled.
        Local.OnChange += Local_OnChange;
    }

    void OnDestroy()
    {
        Local.OnChange -= Local_OnChange;
        if (loadingQueue != null)
        {
            loadingQueue.Clear();
            loadingQueue = null;
        }
    }

    void Local_OnChange(Local.Change change)
    {
        // The pending-applicant tab ignores member events; it is rebuilt only through Switch or
        // Invalidate.
        if (_memberView == ClubSceneUI_MemberItem.View.NewMember) return;
        if (change.Scope == Local.Change.ChangeScope.Member && change.clubid == clubid)
        {
            if (change.IsUpdate)
            {
                // Single-member updates and deletes patch the existing queued rows by member
                // instead of rebuilding the list.
                loadingQueue.Change(change.member);
            }
            else if (change.IsDelete)
            {
                loadingQueue.Remove(change.memberid);
            }
        }
        else if (change.Scope == Local.Change.ChangeScope.Members && change.clubid == clubid && change.IsUpdate)
        {
            UpdateMembers(change.members);
        }
    }

    /// <summary>
    /// Creates the queue on first use, then empties the queue, the avatar visibility detector and
    /// every row under the content root except the hidden template, which later rows are cloned
    /// from.
    /// </summary>
    void ClearItems()
    {
        if (loadingQueue == null)
        {
            loadingQueue = new LoadingQueue(membersScrollView_contentRoot, CreateAndAppendMemberItem);
        }
        loadingQueue.Clear();
        avatarVisibilityDetector.Clear();
        for (int i = 0; i < membersScrollView_contentRoot.childCount; ++i)
        {
            var child = membersScrollView_contentRoot.GetChild(i);
            if (child == memberItem_template.transform) continue;
            Destroy(child.gameObject);
        }
    }

    int UpdateMembers(Local.State.Club.Member[] members)
    {
        ClearItems();
        // Null or empty input leaves the list cleared and reports zero members.
        if (members == null || members.Length == 0) return 0;
        // Sorting works on a copy, so the club's own array keeps its order.
        var memberList = new List<Local.State.Club.Member>(members);
        msHelper.Sort(memberList);
        var count = 0;

        // A level 4 agent sees only itself and the members whose parent_agent_id is its id; for
        // example, if two of five members name the agent as parent, count is 3. Admins see every
        // member. Items are queued only in these two branches.
        if (clubScene.View == ClubScene.ClubView.Agent)
        {
            var me = club.FindMember(Local.Cache.user.id);
            if (me != null && me.level == 4)
            {
                foreach (var member in memberList)
                {
                    if (member.parent_agent_id == me.id || member.id == me.id)
                    {
                        loadingQueue.Add(member);
                        ++count;
                    }
                }
            }
        }
        else if (clubScene.View == ClubScene.ClubView.Admin)
        {
            foreach (var member in memberList)
            {
                loadingQueue.Add(member);
                ++count;
            }
        }
        return count;
    }

    void OnEnable()
    {
        memberButton.isOn = true;
        newMemberButton.isOn = false;
        Switch(ClubSceneUI_MemberItem.View.Member);
        // Switch has already shown the cached list. If TryQueryMembers reports that a query is in
        // flight, the rows are cleared and the loading indicator stays up until either the error
        // callback or the success callback hides it.
        var loading = clubScene.TryQueryMembers(delegate (RESTHub.RESTError error) {
            loadingClubMembers.SetActive(false);
        }, delegate (API999K.GetClubMembersResponse response) {
            loadingClubMembers.SetActive(false);
        });
        if (loading) ClearItems();
        loadingClubMembers.SetActive(loading);
    }

    void Update()
    {
        if (loadingQueue != null)
        {
            loadingQueue.Process();
        }
    }

    #region IDialog
    /// <summary>
    /// Only the admin pending-applicant tab rebuilds on invalidation; the other tabs rely on
    /// Local_OnChange.
    /// </summary>
    public void Invalidate()
    {
        if (clubScene.View == ClubScene.ClubView.Admin && _memberView == ClubSceneUI_MemberItem.View.NewMember)
        {
            Refresh();
        }
    }
    #endregion

    public ClubSceneUI_MemberItem CreateAndAppendMemberItem(Member member)
    {
        // Clones inherit the template's inactive state and its "template" tag, so both are reset.
        // The row is registered with the visibility detector, which ClearItems empties on each
        // rebuild.
        var memberItem = Instantiate(memberItem_template, membersScrollView_contentRoot.transform, false);
        memberItem.gameObject.SetActive(true);
        memberItem.gameObject.tag = "Untagged";
        // Init receives no sort here, so it shows "-"; SelectSortValue then overwrites it with the
        // helper's current sort value.
        memberItem.Init(clubScene, _memberView, OnMemberClicked, member.id, member.display_name, member.alt_id, member.chip);
        memberItem.SelectSortValue(msHelper.CurrentSorting);
        avatarVisibilityDetector.Register(memberItem);
        return memberItem;
    }

    void OnMemberClicked(ClubSceneUI_MemberItem memberItem)
    {
        if (clubScene.View == ClubScene.ClubView.Admin)
        {
            memberDetailsDialog.Show(memberItem.member_id);
        }
    }

    void Switch(ClubSceneUI_MemberItem.View memberView)
    {
        _memberView = memberView;
        // Each switch clears the search text and scrolls back to the top, because the rebuilt list
        // is unfiltered.
        search_Input.text = null;
        membersScrollView_contentRoot.anchoredPosition = Vector2.zero;
        int count = 0;
        if (clubScene.View == ClubScene.ClubView.NonAdmin)
        {
            dynamicLayout.Apply("nonadmin");
            count = UpdateMembers(club.members);
        }
        else if (clubScene.View == ClubScene.ClubView.Admin)
        {
            if (_memberView == ClubSceneUI_MemberItem.View.Member)
            {
                dynamicLayout.Apply("admin_member");
                count = UpdateMembers(club.members);
            }
            else if (_memberView == ClubSceneUI_MemberItem.View.NewMember)
            {
                dynamicLayout.Apply("admin_newmember");
                count = UpdateMembers(club.pending_members);
            }
        }
        else if (clubScene.View == ClubScene.ClubView.Agent)
        {
            dynamicLayout.Apply("agent");
            count = UpdateMembers(club.members);
        }
        // The count shown is the number UpdateMembers queued, so an agent sees only its own
        // downline total.
        memberCount_Text.text = LocalizationService.Get("clubscene_member_membercount", "Member: " + count, "count", count.ToString());
    }

    void Refresh()
    {
        Switch(_memberView);
    }

    public void MemberSortDropdownChanged(int index)
    {
        // The sort is read from the dropdown's current value rather than from the index argument,
        // and then the whole list is rebuilt in the new order.
        msHelper.CurrentSorting = ClubScene_MemberSortingHelper.sorts[memberSortDropdown.value];
        Refresh();
    }

    public void ButtonClicked_Member()
    {
        if (_memberView != ClubSceneUI_MemberItem.View.Member)
        {
            Switch(ClubSceneUI_MemberItem.View.Member);
        }
    }

    public void ButtonClicked_NewMember()
    {
        if (_memberView != ClubSceneUI_MemberItem.View.NewMember)
        {
            Switch(ClubSceneUI_MemberItem.View.NewMember);
        }
    }

    public void Filter(string filter)
    {
        if (loadingQueue != null)
        {
            loadingQueue.Filter(filter, FilterAlgorithm);
        }
    }

    /// <summary>
    /// Matches when the name, lowercased with spaces removed, contains the filter, or when alt_id
    /// contains it as typed; for example "Big Fish" becomes "bigfish" and matches "gfi". The filter
    /// itself is not normalized here.
    /// </summary>
    bool FilterAlgorithm(string filter, Member member)
    {
        bool result = false;
        if (member.display_name.ToLower().Replace(" ", string.Empty).Contains(filter)) result = true;
        if (member.alt_id.Contains(filter)) result = true;
        return result;
    }
}

/*
 * Drives the club counter panel, which lists members so the owner or an agent can send chips out
 * or claim them back, and which also shows trade records. Member rows are not built directly. They
 * are added to a LoadingQueue, which Update processes every frame, building rows through
 * CreateAndAppendMemberItem or CreateTradeRecordItem. The queue must exist before Update runs: it
 * is assigned in the inspector or created by Invalidate. Local.OnChange keeps the member list
 * current. The trade-record tab is served by a transaction log helper that is given the same
 * queue, loading row and see-more row. Send-out and claim-back open the trade dialog for the
 * single member whose toggle is on.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_CounterDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog
{
    public Text chips_text;

    public DynamicLayout dynamicLayout;
    public GameObject loadingTradeRecords;
    public GameObject seeMore;
    public GameObject loadingClubMembers;
    public ClubSceneUI_CounterTradeDialog counterTradeDialog;
    public ToggleGroup tradeToggleGroup;
    public RectTransform membersScrollView_contentRoot;
    public ClubSceneUI_MemberItem memberItem_template;
    public InputField search_Input;
    public LoadingQueue loadingQueue;

    public Toggle tradeToggle;
    public Toggle tradeRecordToggle;

    public AvatarVisibilityDetector avatarVisibilityDetector;

    public ClubScene_TransactionLogHelper tsLogHelper;

    /// <summary>
    /// The active tab; Refresh uses it to choose the layout and whether members or records fill the
    /// list, and Local_OnChange uses it to skip rebuilds.
    /// </summary>
    ClubSceneUI_MemberItem.View _memberView = ClubSceneUI_MemberItem.View.CounterTrade;

    void Awake()
    {
        memberItem_template.gameObject.SetActive(false);
        // Spawned rows are retagged Untagged, so only the template keeps this tag.
        memberItem_template.tag = "template";
        loadingTradeRecords.SetActive(false);
        loadingClubMembers.SetActive(false);
        // The helper is given clubScene and loadingQueue as they stand when Awake runs.
        tsLogHelper = new ClubScene_TransactionLogHelper(this.clubScene, loadingTradeRecords, seeMore, loadingQueue);
        // This subscription lasts for the object's whole life, not just while it is enabled;
        // OnDestroy removes it.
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
        // Only changes for this club are handled. A single-member update or delete goes straight
        // to the queue, while a full members update rebuilds the list.
        if (change.Scope == Local.Change.ChangeScope.Member && change.clubid == clubid)
        {
            if (change.IsUpdate)
            {
                loadingQueue.Change(change.member);
            }
            else if (change.IsDelete)
            {
                loadingQueue.Remove(change.memberid);
            }
        }
        else if (change.Scope == Local.Change.ChangeScope.Members && change.clubid == clubid && change.IsUpdate)
        {
            // Rebuilding the member list while the record tab is showing would clear the records
            // on display.
            if (_memberView != ClubSceneUI_MemberItem.View.CounterTradeRecord)
            {
                UpdateMembers(change.members);
            }
        }
    }

    void OnEnable()
    {
        tradeToggle.isOn = true;
        tradeRecordToggle.isOn = false;

        search_Input.text = null;
        Switch(ClubSceneUI_MemberItem.View.CounterTrade);
        // TryQueryMembers reports whether it sent a request this time. Only then are the rows
        // cleared and the loading row shown, and either callback hides that row again.
        var requestThisTime = clubScene.TryQueryMembers(
            error =>
            {
                loadingClubMembers.SetActive(false);
            },
            response =>
            {
                loadingClubMembers.SetActive(false);
            });

        if (requestThisTime)
        {
            ClearItems();
        }
        loadingClubMembers.SetActive(requestThisTime);
    }

    void ClearItems()
    {
        loadingQueue.additionalItemOffset = 0;
        loadingQueue.Clear();
        loadingTradeRecords.SetActive(false);
        seeMore.SetActive(false);
        avatarVisibilityDetector.Clear();

        // Destroy takes effect at the end of the frame, so child indices stay stable during the
        // loop. The template, loading row and see-more row share this content root and are
        // skipped.
        for (int i = 0; i < membersScrollView_contentRoot.childCount; i++)
        {
            var child = membersScrollView_contentRoot.GetChild(i);
            if (child == memberItem_template.transform || child == loadingTradeRecords.transform || child == seeMore.transform)
                continue;

            Destroy(child.gameObject);
        }
    }

    int UpdateMembers(Local.State.Club.Member[] members)
    {
        // Returns the number of members queued. In the agent view, rows are added only when the
        // viewer is a level-4 member, and then only the viewer and members whose parent_agent_id
        // is the viewer's id. The admin view queues every member, and any other view queues none.
        ClearItems();

        if (members == null || members.Length == 0)
        {
            return 0;
        }

        var membersList = new System.Collections.Generic.List<Local.State.Club.Member>(members);
        // A null display_name sorts first.
        membersList.Sort((a, b) => string.Compare(a.display_name, b.display_name));

        int count = 0;

        if (clubScene.View == ClubScene.ClubView.Agent)
        {
            var youAsMember = club.FindMember(Local.Cache.user.id);

            if (youAsMember != null && youAsMember.level == 4)
            {
                foreach (var item in membersList)
                {
                    if (item.parent_agent_id == youAsMember.id || item.id == youAsMember.id)
                    {
                        loadingQueue.Add(item);
                        count++;
                    }
                }
            }
        }
        else if (clubScene.View == ClubScene.ClubView.Admin)
        {
            foreach (var item in membersList)
            {
                loadingQueue.Add(item);
                count++;
            }
        }

        return count;
    }

    ClubSceneUI_MemberItem CreateAndAppendMemberItem(Local.State.Club.Member member)
    {
        // The template is inactive, so each copy is parented to the content root without keeping
        // its world position, then activated and retagged.
        var item = Instantiate<ClubSceneUI_MemberItem>(memberItem_template, membersScrollView_contentRoot.transform, false);
        item.gameObject.SetActive(true);
        item.tag = "Untagged";
        // tradeToggleGroup is passed so that SendoutOrClaimback can later find the selected row
        // through that group.
        item.Init(clubScene, _memberView, null, member.id, member.display_name, member.alt_id, member.chip, null, tradeToggleGroup);

        // Only member rows are registered with the visibility detector, and ClearItems clears the
        // detector together with the rows.
        avatarVisibilityDetector.Register(item);
        return item;
    }

    ClubSceneUI_MemberItem CreateTradeRecordItem(ref API999K.GetTradeRecordsResponse.TradeRecord tradeRecord)
    {
        var item = Instantiate<ClubSceneUI_MemberItem>(memberItem_template, membersScrollView_contentRoot.transform, false);
        item.gameObject.SetActive(true);
        item.tag = "Untagged";
        item.InitTradeRecord(
             clubScene, ref tradeRecord,
            "counter_traderecord"
            );

        return item;
    }

    public void Invalidate()
    {
        if (loadingQueue == null)
        {
            // The queue is created only when none was assigned, and is given the two row builders
            // it calls while processing.
            loadingQueue = new LoadingQueue(membersScrollView_contentRoot,
				CreateAndAppendMemberItem,
				CreateTradeRecordItem);
        }

        this.chips_text.text = clubScene.AbstractClubChips.ToString();
    }

    public void InvalidateTradeRecords()
    {
        if (this.tsLogHelper != null)
        {
            this.tsLogHelper.InvalidateTradeRecords();
        }
    }

    void Update()
    {
        // This needs loadingQueue to be set, either in the inspector or by Invalidate.
        loadingQueue.Process();
    }

    void Switch(ClubSceneUI_MemberItem.View memberView)
    {
        search_Input.text = null;
        // Each tab change resets the search text and scrolls the list back to the top.
        membersScrollView_contentRoot.anchoredPosition = Vector2.zero;

        _memberView = memberView;
        Refresh();
    }

    public void Refresh()
    {
        if (_memberView == ClubSceneUI_MemberItem.View.CounterTrade)
        {
            dynamicLayout.Apply("trade");
            UpdateMembers(club.members);
        }
        else if (_memberView == ClubSceneUI_MemberItem.View.CounterSendVIP)
        {
            dynamicLayout.Apply("sendvip");
            UpdateMembers(club.members);
        }
        else if (_memberView == ClubSceneUI_MemberItem.View.CounterTradeRecord)
        {
            dynamicLayout.Apply("traderecord");
            // The record tab clears the member rows and loads or restores records only while the
            // record toggle is on. The trade and send-VIP tabs both rebuild from club.members.
            ClearItems();

            if (tradeRecordToggle.isOn)
            {
                tsLogHelper.LoadOrRestore();
            }
        }
    }

    void SendoutOrClaimback(ClubSceneUI_CounterTradeDialog.View view)
    {
        if (!tradeToggleGroup.AnyTogglesOn())
        {
            NotificationUI.LocalizedShow("clubscene_counter_selectmember", "Please select a member");
            return;
        }

        ClubSceneUI_MemberItem itemSelected = null;

        int count = 0;
        // Counting every active toggle rejects both none and several selected; itemSelected ends
        // up as the row of the last toggle.
        foreach (var toggle in tradeToggleGroup.ActiveToggles())
        {
            itemSelected = toggle.gameObject.GetComponentInParent<ClubSceneUI_MemberItem>();
            count++;
        }

        if (count != 1 || itemSelected == null)
        {
            NotificationUI.LocalizedShow("clubscene_counter_selectmember", "Please select a member");
            return;
        }

        // The trade dialog gets the selected row's id, name and chip count, then is shown.
        counterTradeDialog.Setup(this, clubScene, view, itemSelected.member_id, itemSelected.member_name, itemSelected.member_chip);
        counterTradeDialog.gameObject.SetActive(true);
    }

    public void ButtonClicked_View_Trade()
    {
        // Clicking the current tab does nothing, so the list is not rebuilt or scrolled back to
        // the top.
        if (_memberView != ClubSceneUI_MemberItem.View.CounterTrade)
            Switch(ClubSceneUI_MemberItem.View.CounterTrade);
    }

    public void ButtonClicked_View_SendVIP()
    {
        if (_memberView != ClubSceneUI_MemberItem.View.CounterSendVIP)
            Switch(ClubSceneUI_MemberItem.View.CounterSendVIP);
    }

    public void ButtonClicked_View_TradeRecord()
    {
        if (_memberView != ClubSceneUI_MemberItem.View.CounterTradeRecord)
            Switch(ClubSceneUI_MemberItem.View.CounterTradeRecord);
    }

    public void ButtonClicked_SendOut()
    {
        SendoutOrClaimback(ClubSceneUI_CounterTradeDialog.View.SendOut);
    }

    public void ButtonClicked_ClaimBack()
    {
        SendoutOrClaimback(ClubSceneUI_CounterTradeDialog.View.ClaimBack);
    }

    public void ButtonClicked_SendVIP()
    {
        NotificationUI.LocalizedShow("global_featurenotavailable", "Feature not available");
    }

    public void ButtonClicked_SeeMore()
    {
        tsLogHelper.TrySeeMore();
    }

    public void Filter(string filter)
    {
        if (loadingQueue != null)
        {
            // Filtering is handed to the queue, with FilterAlgorithm as the test for each member.
            loadingQueue.Filter(filter, FilterAlgorithm);
        }
    }

    bool FilterAlgorithm(string filter, Local.State.Club.Member member)
    {
        bool result = false;

        if (member.display_name != null)
        {
            // Names are lowercased and stripped of spaces before the substring test, so the filter
            // must already be in that form. For example, "Ann Lee" becomes "annlee", which the
            // filter "nle" matches.
            if (member.display_name.ToLower().Replace(" ", string.Empty).Contains(filter))
            {
                result = true;
            }
        }

        if (member.alt_id != null)
        {
            // The alt_id is tested as it is, and a match on either field includes the member.
            if (member.alt_id.Contains(filter))
            {
                result = true;
            }
        }

        return result;
    }
}

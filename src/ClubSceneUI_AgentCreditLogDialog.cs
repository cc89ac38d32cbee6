/*
 * Lists the current user's trade records in a scroll view. The first enable builds a loading queue
 * that copies the template item for each record, and a transaction-log helper that feeds that
 * queue. Every enable clears the listed items and asks the helper to load or restore records.
 * Update drives the queue's Process each frame.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ClubSceneUI_AgentCreditLogDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog, ClubSceneUI.ISubUI
{
    public RectTransform membersScrollView_contentRoot;
    public ClubSceneUI_MemberItem memberItem_template;
    public GameObject loadingTradeRecords;
    public GameObject seeMore;

    private ClubScene_TransactionLogHelper tsLogHelper;
    private LoadingQueue loadingQueue;

    private void Awake()
    {
        memberItem_template.gameObject.SetActive(false);
        // The template stays inactive and tagged so it can be told apart from the copies made from
        // it.
        memberItem_template.gameObject.tag = "template";

        loadingTradeRecords.SetActive(false);
    }

    public void Invalidate()
    { }

    public void OnEnable()
    {
        if (loadingQueue == null)
        {
            // The member-item factory is left null; this list is filled through the trade-record
            // factory.
            loadingQueue = new LoadingQueue(
                membersScrollView_contentRoot,
                null,
                CreateTradeRecordItem);
        }

        if (tsLogHelper == null)
        {
            tsLogHelper = new ClubScene_TransactionLogHelper(
                clubScene,
                loadingTradeRecords,
                seeMore,
                loadingQueue,
                Local.Cache.user.id);
        }
        ClearItems();
        tsLogHelper.LoadOrRestore();
    }

    private void ClearItems()
    {
        loadingQueue.additionalItemOffset = 0;
        loadingQueue.Clear();

        loadingTradeRecords.SetActive(false);
        seeMore.SetActive(false);

        // The template, loading indicator and see-more row share this content root and are skipped
        // so they survive. Destroy takes effect after the frame's update, so childCount does not
        // shrink during the loop.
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
    
    private ClubSceneUI_MemberItem CreateTradeRecordItem(ref API999K.GetTradeRecordsResponse.TradeRecord tradeRecord)
    {
        var item = Instantiate(memberItem_template, membersScrollView_contentRoot.transform, false);
        item.gameObject.SetActive(true);
        // Copies inherit the template tag, so it is reset for real items.
        item.gameObject.tag = "Untagged";

        item.InitTradeRecord(
            clubScene,
            ref tradeRecord,
            "counter_traderecord");
       
        return item;
    }

    private void Update()
    {
        if (loadingQueue != null) {
            loadingQueue.Process();
        }
    }

    public void ButtonClicked_SeeMore()
    {
        tsLogHelper.TrySeeMore();
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues the rows of one scroll list (club members or trade records) and creates them a few per
/// frame through the owner's delegates, so a long list never stalls a frame. Rows keep the order
/// they were added in, and the last additionalItemOffset children of the content root (a loading
/// marker or a "see more" row put there by LastItemPosition) stay after them. Not serializable on
/// purpose: dialogs test their field for null and build the queue themselves.
/// </summary>
public class LoadingQueue
{
    public delegate ClubSceneUI_MemberItem CreateAndAppendMemberItem(Local.State.Club.Member member);
    public delegate ClubSceneUI_MemberItem CreateAndAppendTradeRecordItem(ref API999K.GetTradeRecordsResponse.TradeRecord record);

    const int ITEMS_PER_FRAME = 5;

    class Entry
    {
        public Local.State.Club.Member member;
        public API999K.GetTradeRecordsResponse.TradeRecord record;
        public bool created;
        public ClubSceneUI_MemberItem item;
    }

    /// <summary>
    /// How many trailing children of the content root new rows are placed before.
    /// </summary>
    public int additionalItemOffset;

    RectTransform contentRoot;
    CreateAndAppendMemberItem createMember;
    CreateAndAppendTradeRecordItem createTradeRecord;
    List<Entry> entries = new List<Entry>();
    int pending;
    string filter;
    Func<string, Local.State.Club.Member, bool> algorithm;

    public LoadingQueue(RectTransform contentRoot, CreateAndAppendMemberItem createMember, CreateAndAppendTradeRecordItem createTradeRecord = null)
    {
        this.contentRoot = contentRoot;
        this.createMember = createMember;
        this.createTradeRecord = createTradeRecord;
    }

    public void Add(Local.State.Club.Member member)
    {
        entries.Add(new Entry { member = member });
        ++pending;
    }

    /// <summary>
    /// The record is copied; the row is created from the copy.
    /// </summary>
    public void Add(ref API999K.GetTradeRecordsResponse.TradeRecord record)
    {
        entries.Add(new Entry { record = record });
        ++pending;
    }

    /// <summary>
    /// Replaces a queued member with its new state; a row already on screen is rebuilt in the same
    /// place. Members that are not in the list are ignored, since the owner decides who is listed.
    /// </summary>
    public void Change(Local.State.Club.Member member)
    {
        var entry = Find(member.id);
        if (entry == null) return;
        entry.member = member;
        // A row destroyed by its own buttons (accept/reject) is not brought back.
        if (!entry.created || entry.item == null) return;
        var old = entry.item;
        entry.item = createMember(member);
        entry.item.transform.SetSiblingIndex(old.transform.GetSiblingIndex());
        UnityEngine.Object.Destroy(old.gameObject);
        ApplyFilter(entry);
    }

    public void Remove(string memberId)
    {
        var entry = Find(memberId);
        if (entry == null) return;
        if (!entry.created) --pending;
        else if (entry.item != null) UnityEngine.Object.Destroy(entry.item.gameObject);
        entries.Remove(entry);
    }

    /// <summary>
    /// Forgets every row, created or not; the owner destroys the rows on screen. The filter stays.
    /// </summary>
    public void Clear()
    {
        entries.Clear();
        pending = 0;
    }

    /// <summary>
    /// Called every frame by the owner: creates the next few queued rows.
    /// </summary>
    public void Process()
    {
        int budget = ITEMS_PER_FRAME;
        for (int i = 0; i < entries.Count && pending > 0 && budget > 0; i++)
        {
            var entry = entries[i];
            if (entry.created) continue;
            entry.item = entry.member != null ? createMember(entry.member) : createTradeRecord(ref entry.record);
            entry.created = true;
            --pending;
            --budget;
            entry.item.transform.SetSiblingIndex(Mathf.Max(0, contentRoot.childCount - 1 - additionalItemOffset));
            ApplyFilter(entry);
        }
    }

    /// <summary>
    /// Shows only the member rows the algorithm accepts for the filter, now and for rows created
    /// later; an empty filter shows all. The filter is lowercased and its spaces removed first, as
    /// the algorithms expect. Trade-record rows are never filtered.
    /// </summary>
    public void Filter(string filter, Func<string, Local.State.Club.Member, bool> algorithm)
    {
        this.filter = string.IsNullOrEmpty(filter) ? null : filter.ToLower().Replace(" ", string.Empty);
        this.algorithm = algorithm;
        foreach (var entry in entries)
        {
            ApplyFilter(entry);
        }
    }

    /// <summary>
    /// Moves a row (the loading marker or "see more") to the end of the list; with
    /// additionalItemOffset 1, rows created later go before it.
    /// </summary>
    public void LastItemPosition(GameObject row)
    {
        row.transform.SetSiblingIndex(contentRoot.childCount - 1);
    }

    Entry Find(string memberId)
    {
        foreach (var entry in entries)
        {
            if (entry.member != null && entry.member.id == memberId) return entry;
        }
        return null;
    }

    void ApplyFilter(Entry entry)
    {
        if (entry.item == null || entry.member == null) return;
        bool show = string.IsNullOrEmpty(filter) || algorithm == null || algorithm(filter, entry.member);
        entry.item.gameObject.SetActive(show);
    }
}

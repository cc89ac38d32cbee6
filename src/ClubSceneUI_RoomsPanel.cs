/*
 * Keeps the club's room list in step with Local state changes. A full table list rebuilds every
 * card, a single-table update refreshes or adds one card, and a delete removes one. Cards are
 * re-sorted by gameplay, small blind and name after each rebuild or removal. lastTableIds
 * remembers which tables were already listed, so only newly seen tables play the bounce-in.
 * Whether the admin or non-admin layout is used depends on whether the current user owns the club.
 */
using System;
using static API999K;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//-----------------------------------------------------------------------------
// ClubSceneUI_RoomsPanel
//-----------------------------------------------------------------------------
public class ClubSceneUI_RoomsPanel : ClubSceneUI.SubUI, ClubSceneUI.ISubUI {
    public DynamicLayout dynamicLayout;
    public ClubSceneUI_RoomItem createRoomButton;
    public ClubSceneUI_RoomItem roomTemplate;
    public GameObject loadingCard;
    public RectTransform roomsScrollView_itemsRoot;
    public ClubSceneUI_RoomCreateDialog roomCreateDialog;
    int animateIndex=0;

    List<string> lastTableIds = new List<string>();

	void Awake () {
        // Hides the template, which stays a child and is cloned for every room card. The loading
        // card stays visible until the first full list arrives.
        createRoomButton.SetupCreateButton(0 ,OnCreateRoomClicked);
        this.roomTemplate.gameObject.SetActive(false);
        loadingCard.SetActive(true);
        Local.OnChange += Local_OnChange;
    }

    void OnDestroy() {
        Local.OnChange -= Local_OnChange;
    }
    #region UI

    /// <summary>
    /// Changes for other clubs are ignored. A single-table update goes through _AppendRoom, which
    /// refreshes a listed card in place, while a bulk update rebuilds the list.
    /// </summary>
    void Local_OnChange(Local.Change change) {
        if (change.Scope == Local.Change.ChangeScope.Table) {
            if (change.IsUpdate && change.clubid == this.club.id) {
                _AppendRoom(change.table);
            }
            else if (change.IsDelete && change.clubid == this.club.id) {
                _RemoveRoom(change.tableid);
            }
        }
        else if (change.Scope == Local.Change.ChangeScope.Tables) {
            if (change.IsUpdate && change.clubid == this.club.id) {
                _UpdateRooms(change.tables);
            }
        }
    }

    public void Invalidate() {
        if (this.club.owner_id == Local.Cache.user.id) {
            this.dynamicLayout.Apply("admin");
        }
        else {
            this.dynamicLayout.Apply("nonadmin");
        }
    }

    void _UpdateRooms(Local.State.Club.Table[] tables) {
        // Resetting animateIndex restarts the stagger, so the first animated card after a rebuild
        // plays without delay.
        animateIndex = 0;
        lastTableIds.Clear();
        loadingCard.SetActive(false);

        for (int i = 0; i < this.roomsScrollView_itemsRoot.childCount; ++i) {
            ClubSceneUI_RoomItem item = this.roomsScrollView_itemsRoot.GetChild(i).GetComponent<ClubSceneUI_RoomItem>();
            if (item == null || item.table == null)
                continue;
            // IDs of the cards being torn down are recorded so that SortRoomItems skips the intro
            // animation for tables that were already on screen.
            lastTableIds.Add(item.table.tableid);
            // Destroy only takes effect at the end of the frame. Disabling the card first keeps
            // the duplicate check in _AppendRoom, which looks only at enabled cards, from
            // refreshing a card that is about to vanish.
            item.enabled = false;
            Destroy(item.gameObject);
        }
        
        // Old cards are already cleared at this point, so a null list leaves no room cards and
        // shows an error notice.
        if (tables == null) {
            NotificationUI.LocalizedShow("clubscene_roomspanel_tableserror", "Error getting club tables");
            return;
        }
        for (int i = 0; i < tables.Length; ++i) {
            _AppendRoom(tables[i],false);
        }

        SortRoomItems();
    }

    void _AppendRoom(Local.State.Club.Table table, bool insertLast = true) {
        // Tables with no time left are never listed.
        if (table.TimeLeftInSeconds == 0)
            return;

        // Don't duplicate existing table entry
        for (int i = 0; i < this.roomsScrollView_itemsRoot.childCount; ++i) {
            ClubSceneUI_RoomItem item = this.roomsScrollView_itemsRoot.GetChild(i).GetComponent<ClubSceneUI_RoomItem>();
            if (item == null || item.table == null)
                continue;
            if (item.enabled && item.table.tableid == table.tableid) {
                // The listed item shows the table's new state instead.
                item.Setup(table, OnRoomClicked);
                return;
            }    
        }

        ClubSceneUI_RoomItem createdItem = GameObject.Instantiate<ClubSceneUI_RoomItem>(this.roomTemplate, this.roomsScrollView_itemsRoot, false);
        createdItem.gameObject.SetActive(true);
        createdItem.Setup(table, OnRoomClicked);

        // Bulk rebuilds pass false and leave the animation to SortRoomItems. A single new card
        // animates at once with zero delay unless its table was listed before the last rebuild.
        if (insertLast) {
            int index = 0;
            createdItem.SetupAnimation(ref index,!lastTableIds.Contains(table.tableid));
        }
    }

    void _RemoveRoom(string tableid) {
        ClubSceneUI_RoomItem[] items = this.roomsScrollView_itemsRoot.GetComponentsInChildren<ClubSceneUI_RoomItem>();
        foreach (ClubSceneUI_RoomItem item in items) {
            if (item == createRoomButton || item == roomTemplate)
                continue;
            if (item.table.tableid == tableid) {
                // DestroyImmediate takes the card out of the hierarchy right away, so the
                // SortRoomItems call below no longer finds it.
                GameObject.DestroyImmediate(item.gameObject);
                break;
            }
        }
        SortRoomItems();
    }

    void SortRoomItems() {
        ClubSceneUI_RoomItem[] items = this.roomsScrollView_itemsRoot.GetComponentsInChildren<ClubSceneUI_RoomItem>();
        List<ClubSceneUI_RoomItem> roomItems = new List<ClubSceneUI_RoomItem>();
        foreach (ClubSceneUI_RoomItem item in items) {
            if (item == createRoomButton || item == roomTemplate)
                continue;
            roomItems.Add(item);
        }
        roomItems.Sort(TableSortingLogic);
        for (int i = 0; i < roomItems.Count; ++i) {
            // Room cards are placed from sibling index 2 onward, keeping the first two children in
            // front of them.
            roomItems[i].transform.SetSiblingIndex(2 + i);
            roomItems[i].SetupAnimation(ref animateIndex, !lastTableIds.Contains(roomItems[i].table.tableid));
        }
    }

    private int TableSortingLogic(ClubSceneUI_RoomItem a, ClubSceneUI_RoomItem b) {
        // Cards are ordered by gameplay string in descending order, so "pokdeng" cards come before
        // "ninek". Ties are broken by ascending small blind, so a blind of 10 comes before 20, and
        // then by display name.
        if (a.table.settings.gameplay == b.table.settings.gameplay) {
            if (a.table.settings.blinds_small == b.table.settings.blinds_small) {
                return a.table.settings.display_name.CompareTo(b.table.settings.display_name);
            }
            return (int)(a.table.settings.blinds_small - b.table.settings.blinds_small);
        }
        return b.table.settings.gameplay.CompareTo(a.table.settings.gameplay);
    }

    void OnCreateRoomClicked(ClubSceneUI_RoomItem roomItem) {
        this.roomCreateDialog.gameObject.SetActive(true);
    }

    void OnRoomClicked(ClubSceneUI_RoomItem roomItem) {
        clubScene.EnterRoom(roomItem.table);
    }
    #endregion
}

/*
 * Keeps the Clubs tab's rows in step with the local cache. Awake builds rows from
 * Local.Cache.clubs. Local.OnChange then adds, updates, removes or rebuilds them, and every change
 * ends in UpdateClubItemPositions. That method stacks the rows and switches between the add-club
 * button and the first-time image. The inactive template is cloned for new rows and skipped
 * whenever children are walked.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using static RESTHub;


public class MenuSceneUI_ClubsTab : MonoBehaviour, MenuSceneUI.ISubUI
{
	// Injected
	public MenuScene menuScene;
	public AnchorMover clubsTabAnimation;
	public RectTransform clubsTab_itemsRoot;
	public MenuSceneUI_ClubItem clubItem_template;
    public Button clubsTab_clubAddMenu_Button;
    public GameObject clubsTab_clubFirstTime;

    void Awake()
	{

		clubItem_template.gameObject.SetActive(false);

		// for all clubs
		var clubs = Local.Cache.clubs;
		if(clubs != null)
		{
			foreach (var club in clubs) {
				AddOrUpdateClub(club, true);
			}

			UpdateClubItemPositions();
		}		

		// on change
		Local.OnChange += this.Local_OnChange;

		// animation
		clubsTabAnimation.XMoveTo(1.5f, 1.5f, true);
		clubsTabAnimation.XMoveTo(0.5f, 0.5f, false, 0.15f);
	}

	void OnDestroy()
	{
		Local.OnChange -= this.Local_OnChange;
	}

	/// <summary>
	/// Left empty because rows follow Local.OnChange directly.
	/// </summary>
	public void Invalidate()
	{
	}

	void Local_OnChange(Local.Change change)
	{
		var ui_change = false;

		// A single-club change updates or removes one row; a Clubs change replaces the whole list.
		if(change.Scope == Local.Change.ChangeScope.Club)
		{
			if(change.IsUpdate)
			{
				AddOrUpdateClub(change.club);
				ui_change = true;
			}
			else if(change.IsDelete)
			{
				DeleteItem(change.RemovedClubId);
				ui_change = true;
			}
		}
		else if(change.Scope == Local.Change.ChangeScope.Clubs && change.IsUpdate)
		{
			ClearItems();

			// for all change clubs
            foreach (var club in change.clubs)
			{
				AddOrUpdateClub(club);
			}
			ui_change = true;
		}


		if(ui_change)
			UpdateClubItemPositions();
	}

	void DeleteItem(string clubid)
	{
		var clubItems = clubsTab_itemsRoot.GetComponentsInChildren<MenuSceneUI_ClubItem>();
		for (int i = 0; i < clubItems.Length; i++) {
			if (clubItems [i] == this.clubItem_template)
				continue;

			// DestroyImmediate removes the row at once, so the repositioning that follows no
			// longer counts it.
			if (clubItems [i].clubid == clubid)
				DestroyImmediate (clubItems [i].gameObject);
		}
	}

	void ClearItems()
	{
		// Children are gathered before any are destroyed, because destroying while indexing would
		// shift later children and skip some.
		Queue<GameObject> objToBeRemoved = new Queue<GameObject>();

		for (int i = 0; i < clubsTab_itemsRoot.childCount; i++) {
			var c = clubsTab_itemsRoot.GetChild(i);
			if (c == this.clubItem_template.transform)
				continue;
			objToBeRemoved.Enqueue(c.gameObject);
		}

		while (objToBeRemoved.Count > 0) {
			DestroyImmediate(objToBeRemoved.Dequeue());
		}
	}

	/// <summary>
	/// Null clubs are ignored. An existing row with the same id is refreshed, or destroyed if the
	/// club is archived. An archived club without a row gets none.
	/// </summary>
	void AddOrUpdateClub(Local.State.Club club, bool animate = false)
	{
		if (club == null)
			return;

		// check duplicate
		var items = clubsTab_itemsRoot.GetComponentsInChildren<MenuSceneUI_ClubItem>();
		for (int i = 0; i < items.Length; i++) {
			if (items [i].clubid == club.id) {
				
				if(club.is_archive)
					GameObject.Destroy(items[i].gameObject);
				else
					items [i].Setup(menuScene, club);

				return;
			}
		}

		if (club.is_archive)
			return;

		var obj = GameObject.Instantiate(clubItem_template, clubsTab_itemsRoot.transform, false);
		// Instantiate appends the clone last, so childCount - 1 is its sibling index, which sets
		// its entrance delay.
		obj.Setup(menuScene, club, animate ? (int?) (clubsTab_itemsRoot.childCount - 1) : null);
		obj.gameObject.SetActive(true);
	
	}

	/// <summary>
	/// Each row's offset is its own height times its index, so the layout assumes equal heights.
	/// For example, three rows 120 high sit at 0, -120 and -240, and the root becomes 360 high.
	/// </summary>
	void UpdateClubItemPositions()
	{
		var y = 0f;
		var count = 0;
		for (int i = 0; i < clubsTab_itemsRoot.childCount; i++) {
			var c = clubsTab_itemsRoot.GetChild (i);
			if (c == this.clubItem_template.transform)
				continue;
			
			var item = c.GetComponent<RectTransform> ();

			var p = item.anchoredPosition;
			p.y = item.sizeDelta.y * -count;
			item.anchoredPosition = p;

			y += item.sizeDelta.y;
			count++;
		}

		var s = clubsTab_itemsRoot.sizeDelta;
		s.y = y;
		clubsTab_itemsRoot.sizeDelta = s;

        // When the top is empty, show "clubsTab_clubFirstTime" image. Otherwise, show "clubsTab_clubAddMenu_Button" image.
        if (count == 0)
        {
            clubsTab_clubAddMenu_Button.gameObject.SetActive(false);
            clubsTab_clubFirstTime.SetActive(true);
        }
        else
        {
            clubsTab_clubAddMenu_Button.gameObject.SetActive(true);
            clubsTab_clubFirstTime.SetActive(false);
        }
	}
}

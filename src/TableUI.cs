/*
 * Passes every controller Changed event to the chairs, pots and centre-card views, and toggles the
 * start-table button and waiting text. Start sets the table sprite and the centre-card visibility
 * once, from the room settings.
 */
using UnityEngine;
using UnityEngine.UI;
using static API999K;

public class TableUI : MonoBehaviour
{

	public ChairsUI chairs;
	public PotsUI pots;
	public ControllerUI controller;
    public GameObject startTableButton;
    public GameObject waitAdminText;
	public Image tableImage;
    public Sprite tableSprite_red;
    public Sprite tableSprite_blue;

	NineKVisController control;

	void Awake()
	{
		control = GetComponentInParent<NineKVisController>();
		control.Changed += Control_Changed;
        startTableButton.SetActive(false);
        waitAdminText.SetActive(false);
	}

	void Start()
	{
		if (control.GambitClient.Info.settings.gameplay == RoomGamePlay.ninek.ToString())
		{
			tableImage.sprite = tableSprite_red;
		} else if (control.GambitClient.Info.settings.gameplay == RoomGamePlay.pokdeng.ToString())
		{
			tableImage.sprite = tableSprite_blue;
		} else
		{
			// Any gameplay other than pokdeng uses the red sprite.
			tableImage.sprite = tableSprite_red;
		}

		controller.gameObject.SetActive(
			control.GambitClient.Info.gameplay == RoomGamePlay.pokdeng
			&& control.GambitClient.Info.settings.gamemode == "shot"
		);
	}

	void OnDestroy()
	{
		// Unsubscribes so the controller stops calling into this destroyed component.
		control.Changed -= Control_Changed;
	}

	void Control_Changed(NineKPayload.Change change)
	{
		chairs.Show(change.after);
		pots.Show(change.after);
		controller.Show(change.after);

		bool startTableButtonVisible = !change.after.gs.tbst && change.after.IsValidAction("starttable");
		startTableButton.SetActive(startTableButtonVisible);
		// The waiting text shows only while the table is not started and the button is hidden.
		// Once tbst is true, both are hidden.
		bool waitAdminTextVisible = !change.after.gs.tbst && !startTableButtonVisible;
        waitAdminText.SetActive(waitAdminTextVisible);
	}
}

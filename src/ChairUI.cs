/*
 * Drives one seat's visuals: a player view, a dealer view, and two placeholder objects, sitSlot
 * and emptySlot. ChairsUI calls Show with the seat's data. The controller's LocalChanged event
 * re-runs the seat check, so the placeholders follow the local user's seat choice.
 */
using UnityEngine;
using static API999K;

public class ChairUI : MonoBehaviour
{

	public PlayerUI player;
	public DealerUI dealer;
	public GameObject sitSlot;
    public GameObject emptySlot;
	NineKVisController _controller;

    public int Slot { get; set; }
    public float VirtualSlot { get; set; }

	void Awake()
	{

		_controller = GetComponentInParent<NineKVisController>();
		_controller.LocalChanged += (payload) => CheckLocalSlot(payload);
	}

	/// <summary>
	/// Picks one of three states. The player is shown when the seat is taken. emptySlot appears
	/// only when the local user sits elsewhere and this seat is free. sitSlot appears only when the
	/// local user has no seat and this seat is free.
	/// </summary>
	bool CheckLocalSlot(NineKPayload payload)
	{
		NineKPayload.NineKPlayer player = payload.gs.comp[Slot];
		if (payload.SelfSittingSlot != null)
		{
			if (Slot == (int)payload.SelfSittingSlot)
			{
				// The local user's own seat draws payload.SelfPlayer instead of the comp entry.
				this.player.Show(payload, payload.SelfPlayer);
                emptySlot.SetActive(false);
				sitSlot.SetActive(false);
			}
			else if (player.Exists)
			{
				this.player.Show(payload, player);
                emptySlot.SetActive(false);
				sitSlot.SetActive(false);
			} else
			{
				this.player.Hide();
                emptySlot.SetActive(true);
				sitSlot.SetActive(false);
			}
		}
		else
		{
			if (player.Exists)
			{
				this.player.Show(payload, player);
                emptySlot.SetActive(false);
                sitSlot.SetActive(false);
			}
			else
			{
				this.player.Hide();
                emptySlot.SetActive(false);
                sitSlot.SetActive(true);
			}
		}
		return true;
	}

	public void Show(NineKPayload payload, NineKPayload.NineKPlayer player)
	{
		dealer.Show(payload, player);
		CheckLocalSlot(payload);
	}

	public void Hide()
	{
		player.Hide();
        sitSlot.SetActive(false);
		dealer.Hide();
	}
}

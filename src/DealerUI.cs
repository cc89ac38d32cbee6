/*
 * Shows a dealer marker for a chair, rotates it around the table by the chair's share of the seats
 * each frame while a payload is current, and hides it for non-dealer players.
 */
using UnityEngine;
using UnityEngine.UI;

public class DealerUI : MonoBehaviour {
	public Image dealerImage;
	private NineKVisController control;
	private ChairUI chairUI;

	private void Awake() {
		control = GetComponentInParent<NineKVisController>();
		chairUI = GetComponentInParent<ChairUI>();
	}

	private void Update() {
		if (control.Current != null)
			UpdatePosition(control.Current);
	}

	private void UpdatePosition(NineKPayload payload) {
		float rotationFraction = chairUI.VirtualSlot / payload.gs.comp.Length;
		gameObject.transform.localRotation = Quaternion.Euler(0, 0, -360 * rotationFraction);
		// The opposite rotation cancels the parent's turn, so the image keeps its upright
		// orientation.
		dealerImage.gameObject.transform.localRotation = Quaternion.Euler(0, 0, 360 * rotationFraction);
	}

	public void Show(NineKPayload payload, NineKPayload.NineKPlayer player) {
		if (player.type == "dealer") {
			gameObject.SetActive(true);
			UpdatePosition(payload);
		} else {
			Hide();
		}
	}

	public void Hide() {
		gameObject.SetActive(false);
	}
}

/*
 * Handles the amount prompt for sending chips to one club member, or claiming chips back from one.
 * The counter panel calls Setup with the member and the direction before activating the dialog.
 * Enabling clears the amount and focuses the field at the end of the frame. Confirm checks the
 * viewer's role and validates the amount against the club's or the member's chips. It then calls
 * the admin or the downline variant of the request, closing on either outcome and refreshing the
 * counter's trade records on success.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_CounterTradeDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog
{
	public enum View{ SendOut, ClaimBack }

	public Text header_Text;
	public Text hint_Text;
	public InputField amount_Input;

	ClubSceneUI_CounterDialog counterDialog;
	string member_id;
	int member_chip;
	View _view;

	public void Setup(ClubSceneUI_CounterDialog counterDialog, ClubScene clubScene, View view, string member_id, string member_name, int member_chip)
	{
		this.counterDialog = counterDialog;
		this.clubScene = clubScene;
		_view = view;
		this.member_id = member_id;
		this.member_chip = member_chip;

		if(view == View.SendOut)
		{
			header_Text.text = LocalizationService.Get("clubscene_counter_sendout", "Send Out");
			// The send-out hint shows the club's chips, and the claim-back hint shows the member's
			// name and chips.
			hint_Text.text = LocalizationService.Get("clubscene_counter_hintsendout", "Club: " + clubScene.AbstractClubChips, "chips", clubScene.AbstractClubChips.ToString());
		}
		else if(view == View.ClaimBack)
		{	
			header_Text.text = LocalizationService.Get("clubscene_counter_claimback", "Claim Back");
			hint_Text.text = LocalizationService.Get("clubscene_counter_hintclaimback", member_name + ": " + member_chip, "name", member_name, "chips", member_chip.ToString());
		}
	}

	void OnEnable()
	{
		amount_Input.text = null;
		StartCoroutine (ActivateInputField ());
	}

	System.Collections.IEnumerator ActivateInputField()
	{
		yield return new WaitForEndOfFrame ();
		amount_Input.ActivateInputField ();
	}

	public void ButtonClicked_Confirm()
	{
		// Only the club owner in the admin view, or a level-4 member in the agent view, may
		// proceed; any other view returns without a notice.
		if (clubScene.View == ClubScene.ClubView.Admin) {
			if (club.owner_id != Local.Cache.user.id) {
				return;
			}
		} else if (clubScene.View == ClubScene.ClubView.Agent) {
			var youAsMember = club.FindMember(Local.Cache.user.id);
			if (youAsMember == null || (youAsMember.level != 4)) {
				return;
			}
		} else {
			return;
		}

		int amount;
		// Empty or non-numeric text fails TryParse, and zero or negative amounts are rejected too.
		if(int.TryParse (amount_Input.text, out amount) && amount > 0)
		{
			if(_view == View.SendOut)
			{
				// The send-out limit is the club's current chip count.
				if(amount > clubScene.AbstractClubChips)
				{
					NotificationUI.LocalizedShow("clubscene_counter_notenoughchip", "Not enough chip");
					return;
				}

				if (clubScene.View == ClubScene.ClubView.Admin) {
					clubScene.Sendout(member_id, amount,
						success =>
						{
							gameObject.SetActive(false);
							// On success the counter's trade records are refreshed, while failure
							// only closes the dialog.
							counterDialog.tsLogHelper.InvalidateTradeRecords();
						},
						fail =>
						{
							gameObject.SetActive (false);
						});
				} else if (clubScene.View == ClubScene.ClubView.Agent) {
					clubScene.SendoutDownline (member_id, amount, 
						success =>
						{
							gameObject.SetActive(false);
							counterDialog.tsLogHelper.InvalidateTradeRecords();
						},
						fail =>
						{
							gameObject.SetActive (false);
						});
				}
			}
			else if(_view == View.ClaimBack)
			{
				// The claim-back limit is the member's chip count captured when Setup ran.
				if(amount > member_chip)
				{
					NotificationUI.LocalizedShow("clubscene_counter_notenoughchip", "Not enough chip");
					return;
				}

				if (clubScene.View == ClubScene.ClubView.Admin) {
					clubScene.Claimback(member_id, amount,
						success =>
						{
							gameObject.SetActive(false);
							counterDialog.tsLogHelper.InvalidateTradeRecords();
						},
						fail =>
						{
							gameObject.SetActive (false);
						});
				} else if (clubScene.View == ClubScene.ClubView.Agent) {
					clubScene.ClaimbackDownline (member_id, amount,
						success =>
						{
							gameObject.SetActive(false);
							counterDialog.tsLogHelper.InvalidateTradeRecords();
						},
						fail =>
						{
							gameObject.SetActive (false);
						});
				}
			}
		}
		else
		{
			NotificationUI.LocalizedShow("clubscene_counter_invalidamount", "Invalid amount");
		}
	}

	public void Invalidate()
	{
		
	}
}

/*
 * Represents one row in the club's member lists and trade-record lists. Init stores the member's
 * identity, builds the AvatarMeta used by the avatar visibility detector, and picks a layout from
 * the club view and the row's View. InitTradeRecord is a separate setup path for trade-record
 * rows. SelectSortValue reads the member's stats from the club, and the button handlers forward
 * clicks to the owner's callback or to clubScene.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_MemberItem : MonoBehaviour, IDetectableAvatar
{
	public RectTransform rectTransform;
	public AvatarImage user_Image;
	public Text name_Text;
	public Text id_Text;
	public DynamicLayout dynamicLayout;
	public Text sortValue_Text;
	public Toggle counterTrade_toggle;
	public Text memberChip_Text;
	public Text traderecord_source_Text;
	public Text traderecord_destination_Text;
	public Text traderecord_chip_Text;
	public Text traderecord_datetime_Text;
	ClubScene clubScene;
	Action<ClubSceneUI_MemberItem> onClick;

	public enum Sort { Fee, Winnings, Hands }
	/// <summary>
	/// Row roles; in admin and agent views each role selects its own layout name in Init.
	/// </summary>
	public enum View { Member, NewMember, CounterTrade, CounterSendVIP, CounterTradeRecord, SelectDownline, GrantAgentCredit, CurrentDownline }

    public AvatarImage Avatar { get { return user_Image; } }
	public AvatarVisibilityDetector.Meta AvatarMeta { get; private set; }
	public View MemberItemView { get; private set; }
	public string member_id { get; private set; }
	public string member_altid { get; private set; }
	public string member_name { get; private set; }
	public int member_chip { get; private set; }

	public void Init(ClubScene clubScene, View memberView, Action<ClubSceneUI_MemberItem> onClick, string member_id, string member_name, string alt_id, int member_chip, Sort? sort = null, ToggleGroup toggleGroup = null)
	{
		this.clubScene = clubScene;
		this.onClick = onClick;
		this.member_id = member_id;
		this.member_altid = alt_id;
		this.member_name = member_name;
		this.member_chip = member_chip;
		this.MemberItemView = memberView;
		// Identifies this row to the avatar visibility detector as a member of this club.
		AvatarMeta = new AvatarVisibilityDetector.Meta()
		{
			avatarType = AvatarVisibilityDetector.AvatarType.ClubMember,
			club_id = clubScene.club.id,
			member_id = member_id,
		};
		name_Text.text = member_name;
		id_Text.text = "ID: " + alt_id;
		if (sortValue_Text != null)
		{
			sortValue_Text.horizontalOverflow = HorizontalWrapMode.Overflow;
		}
		// Admin and agent views pick a layout per row role, while the non-admin view always uses
		// one layout. Only Member and CurrentDownline rows fill the sort value here.
		if (clubScene.View == ClubScene.ClubView.Admin || clubScene.View == ClubScene.ClubView.Agent)
		{
			if (memberView == View.Member)
			{
				dynamicLayout.Apply("member");
				SelectSortValue(sort);
			}
			else if (memberView == View.NewMember)
			{
				dynamicLayout.Apply("newmember");
			}
			else if (memberView == View.CounterTrade)
			{
				memberChip_Text.text = member_chip.ToString();
				// A shared group makes the selection exclusive across rows; when the group is
				// null, each toggle stands alone.
				counterTrade_toggle.group = toggleGroup;
				dynamicLayout.Apply("counter_trade");
			}
			else if (memberView == View.CounterSendVIP)
			{
				counterTrade_toggle.group = toggleGroup;
				dynamicLayout.Apply("counter_sendvip");
			}
			else if (memberView == View.CounterTradeRecord)
			{
				dynamicLayout.Apply("counter_traderecord");
			}
			else if (memberView == View.SelectDownline)
			{
				dynamicLayout.Apply("select_downline");
			}
			else if (memberView == View.CurrentDownline)
			{
				dynamicLayout.Apply("current_downline");
				SelectSortValue(sort);
			}
			else if (memberView == View.GrantAgentCredit)
			{
				dynamicLayout.Apply("grant_agent_credit");
			}
		}
		else if (clubScene.View == ClubScene.ClubView.NonAdmin)
		{
			dynamicLayout.Apply("nonadmin");
		}
	}

	public void InitTradeRecord(ClubScene clubScene, ref API999K.GetTradeRecordsResponse.TradeRecord tradeRecord, string dynamicLayoutId = "counter_traderecord")
	{
		this.clubScene = clubScene;
		member_id = tradeRecord.member_id;
		dynamicLayout.Apply(dynamicLayoutId);
		// The format "0.##" drops trailing zeros: 12.50 shows "12.5" and 12 shows "12".
		traderecord_chip_Text.text = tradeRecord.received_chip.ToString("0.##");
		// The timestamp is parsed with the current culture and shown in local time as short date
		// plus short time.
		var dt = DateTime.Parse(tradeRecord.created).ToLocalTime();
		traderecord_datetime_Text.text = dt.ToShortDateString() + " " + dt.ToShortTimeString();
		var user = clubScene.club.FindMember(tradeRecord.user_id);
		// Names come first from the club's current member record, then from the name stored on the
		// trade record, and otherwise show "-".
		traderecord_source_Text.text = user != null ? user.display_name : !string.IsNullOrEmpty(tradeRecord.user_name) ? tradeRecord.user_name : "-";
		var member = clubScene.club.FindMember(tradeRecord.member_id);
		member_name = member != null ? member.display_name : !string.IsNullOrEmpty(tradeRecord.member_name) ? tradeRecord.member_name : "-";
		// The event name prefix picks the wording: "transfer..." becomes "Send out to NAME",
		// "claim..." becomes "Claim back from NAME", and anything else shows just the name.
		if (tradeRecord.eventname.StartsWith("transfer"))
		{
			traderecord_destination_Text.text = LocalizationService.Get("clubscene_counter_sendoutto", "Send out to " + member_name, "name", member_name);
		}
		else if (tradeRecord.eventname.StartsWith("claim"))
		{
			traderecord_destination_Text.text = LocalizationService.Get("clubscene_counter_claimbackfrom", "Claim back from " + member_name, "name", member_name);
		}
		else
		{
			traderecord_destination_Text.text = member_name;
		}
	}

	/// <summary>
	/// Shows and returns the chosen stat for this row's member. With no sort, or no matching member
	/// in the club, it shows "-" and returns 0. Fee keeps two decimals, while winnings are
	/// truncated to int, so 123.9 shows and returns 123.
	/// </summary>
	public double SelectSortValue(Sort? sort)
	{
		if (sort == null)
		{
			sortValue_Text.text = "-";
			return 0;
		}
		var member = clubScene.club.FindMember(member_id);
		if (member != null)
        {
			switch (sort.Value)
			{
				case Sort.Fee:
					{
						sortValue_Text.text = member.stat.rake.ToString("0.00");
						return member.stat.rake;
					}
				case Sort.Hands:
					{
						sortValue_Text.text = member.stat.hand.ToString();
						return member.stat.hand;
					}
				case Sort.Winnings:
					{
						var winning = (int)member.stat.GetSumWinlossAmount();
						sortValue_Text.text = winning.ToString();
						return winning;
					}
			}
		}
		sortValue_Text.text = "-";
		return 0;
	}

	public void ButtonClicked_Self()
	{
		if (clubScene.View == ClubScene.ClubView.Admin || clubScene.View == ClubScene.ClubView.Agent)
		{
			// In selection roles, a click anywhere on the row flips its toggle before the callback
			// runs, so the callback sees the new state.
			if (MemberItemView == View.CounterTrade || MemberItemView == View.CounterSendVIP || MemberItemView == View.SelectDownline)
			{
				counterTrade_toggle.isOn = !counterTrade_toggle.isOn;
			}
		}
		if (onClick != null) onClick(this);
	}

	public void ButtonClicked_Accept()
	{
		// The row removes itself right after asking clubScene to accept the member, without
		// waiting for a result.
		clubScene.AcceptOrReject(true, member_id);
		Destroy(this.gameObject);
	}

	public void ButtonClicked_Reject()
	{
		// Same as accepting, but passes false so the applicant is rejected.
		clubScene.AcceptOrReject(false, member_id);
		Destroy(this.gameObject);
	}
}

/*
 * Fills the non-admin club summary on Invalidate: the current user's chips in this club, or "0"
 * when the user is not a member, plus the club's member count.
 */
using UnityEngine;
using UnityEngine.UI;
using static ClubSceneUI;

public class ClubSceneUI_NonAdminDialog : ClubSceneUI.SubUI, IDialog
{
    public Text clubChips_Text;
    public Text memberCount_Text;
	public void Invalidate()
    {
        var me = club.FindMember(Local.Cache.user.id);
        clubChips_Text.text = me != null ? me.chip.ToString() : "0";
        memberCount_Text.text = club.member_count.ToString();
    }
}

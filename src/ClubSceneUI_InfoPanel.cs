/*
 * Fills the club header with the avatar, name, alt id, notice and chip count, then applies the
 * layout that matches the viewer's role: nonadmin, admin or agent.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_InfoPanel : ClubSceneUI.SubUI, ClubSceneUI.ISubUI
{
    public AvatarImage club_Image;
    public Text clubName_Text;
    public Text clubId_Text;
    public Text clubNotice_Text;
    public Text chips_Text;

    public DynamicLayout dynamicLayout;

    public void Invalidate()
    {
        club_Image.LoadAvatar(club);
        clubName_Text.text = club.display_name;
        clubId_Text.text = "ID: " + club.alt_id;
        clubNotice_Text.text = club.notice;
        chips_Text.text = clubScene.AbstractClubChips.ToString();


        // A view matching none of the three leaves the layout unchanged.
        if (clubScene.View == ClubScene.ClubView.NonAdmin)
        {
            dynamicLayout.Apply("nonadmin");
        }
        else if (clubScene.View == ClubScene.ClubView.Admin)
        {
            dynamicLayout.Apply("admin");
        }
        else if (clubScene.View == ClubScene.ClubView.Agent)
        {
            dynamicLayout.Apply("agent");
        }
    }
}

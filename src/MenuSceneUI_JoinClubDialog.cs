/*
 * Lets the player look up a club by its alt ID, preview it and send a join request, all through
 * MenuScene.GetClub and JoinClub. Each time the dialog is enabled it clears the input and shows
 * the lookup panel again.
 */
using UnityEngine;
using UnityEngine.UI;
using static RESTHub;

public class MenuSceneUI_JoinClubDialog : MonoBehaviour, MenuSceneUI.IDialog
{
    public MenuScene menuScene;

    public GameObject lookup_Panel;
    public GameObject preview_Panel;
    public AvatarImage clubIcon;

    public InputField clubsTab_joinClub_altId;

    public Text clubName_Text;
    public Text clubId_Text;
    public Text ownerName_Text;
    public Text memberCount_Text;
    public InputField clubNotice_Input; 

    void OnEnable()
    {
        this.clubsTab_joinClub_altId.text = null;
        this.lookup_Panel.SetActive(true);
        this.preview_Panel.SetActive(false);
    }

    void Setup(Local.State.Club club)
    {
        
        this.clubName_Text.text = club.display_name;
        this.clubId_Text.text = "ID: " + club.alt_id;
        this.ownerName_Text.text = club.owner_display_name;
        this.memberCount_Text.text = club.member_count.ToString();
        this.clubNotice_Input.text = club.notice;
    }

    public void ButtonClicked_Join()
    {
        // The lookup panel is hidden during the search and returns on error; a found club fills
        // the preview panel and loads its avatar.
        this.lookup_Panel.SetActive(false);

        this.menuScene.GetClub(
            this.clubsTab_joinClub_altId.text,
            (club) => {
                this.Setup(club);
                this.clubIcon.LoadAvatar(club.id, string.Empty, club.avatar_source, club.avatar_custom_id, string.Empty, club.avatar_timestamp); 
                this.preview_Panel.SetActive(true);
            },
			(error) => {
                this.lookup_Panel.SetActive(true);
            });
    }

    public void ButtonClicked_Apply()
    {
        // The request reuses the typed alt ID, and the dialog closes whether the request succeeds
        // or fails.
        this.menuScene.JoinClub(
            this.clubsTab_joinClub_altId.text,
            success: (response) =>
            {
                this.gameObject.SetActive(false);
            },
            error: (error) =>
            {
                this.gameObject.SetActive(false);
            });
    }
}

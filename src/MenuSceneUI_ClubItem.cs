/*
 * Shows one club row: its avatar, its name and a layout chosen by the player's role. It can slide
 * in with a delay, and it shows a mask while any GambitEngine client is playing in that club.
 * Clicking the row opens the club scene.
 */
using UnityEngine;
using UnityEngine.UI;


public class MenuSceneUI_ClubItem : MonoBehaviour
{
	// Injected
	public DynamicLayout dynamicLayout;
	public AvatarImage avatar;
	public Text clubName_text;
	public AnchorMover anchorMover;
	public GameObject playingMasker;
	private MenuScene menuScene;

	public string clubid { get; private set; }

	public void Setup(MenuScene menuScene, Local.State.Club club, int? animateIndex = null) {

		avatar.LoadAvatar(club);

		this.menuScene = menuScene;
		this.clubid = club.id;
		this.clubName_text.text = club.display_name;

		// Ownership is checked first, so an owner whose user_level is 4 still gets "admin".
		if(club.owner_id == Local.Cache.user.id)
		{
			dynamicLayout.Apply("admin");
        }
        else if(club.user_level == 4)
        {
            dynamicLayout.Apply("agent");
        }
        else
		{
            dynamicLayout.Apply("nonadmin");
        }


		if (animateIndex != null) {
			anchorMover.XMoveTo(1, 2, true);
			// Rows further down start later, by 0.25 plus 0.05 per index, so index 3 waits 0.4.
			anchorMover.XMoveTo(0, 1, false, 0.25f + (float) animateIndex * 0.05f);
		}

		bool isPlaying = false;
		foreach (var client in GambitEngine.Instance.Clients) {
			if (client.Info.club_id == club.id) {
				isPlaying = true;
				break;
			}
		}
		playingMasker.gameObject.SetActive(isPlaying);


	}

	public void ButtonClicked()
	{
		menuScene.GoToClubScene(this.clubid);		
	}
}

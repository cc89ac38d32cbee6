/*
 * Fills the admin panel's chip, level and statistic texts from the scene and club when
 * invalidated; the rating button only shows a not-available notice.
 */
using UnityEngine.UI;

public class ClubSceneUI_AdminDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog, ClubSceneUI.ISubUI
{
    public Text clubChips_Text;
    public Text clubLevel_Text;
    public Text stat_games_Text;
    public Text stat_rake_Text;
    public Text stat_hands_Text;

    public void Invalidate()
    {
        clubChips_Text.text = clubScene.AbstractClubChips.ToString();
        clubLevel_Text.text = "LV." + club.level.ToString();
        stat_games_Text.text = club.stat.game.ToString();
        // "0.##" keeps up to two decimals and drops trailing zeros, e.g. 12.5 stays 12.5 and 3.0
        // becomes 3.
        stat_rake_Text.text = club.stat.rake.ToString("0.##");
        stat_hands_Text.text = club.stat.hand.ToString();
    }
    
    public void ClubRatingButtonClicked()
    {
        NotificationUI.LocalizedShow("global_featurenotavailable", "Feature not available");
    }
}

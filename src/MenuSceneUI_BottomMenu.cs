/*
 * Highlights the bottom menu button for the tab that the tab layout currently targets, and
 * forwards button clicks to that layout. Each click calls a MoveTo method on the tab layout, which
 * records the new target and then calls back into Invalidate here. The enlarged icon therefore
 * always follows the layout's TargetedTab rather than the click itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSceneUI_BottomMenu : MonoBehaviour
{
    public MenuSceneUI menuSceneUI;
    public MenuSceneUI_TabLayout tabLayout;

    [Header("Tab Buttons")]
    public Image shopButtonImage;
    public Image noticeButtonImage;
    public Image playButtonImage;
    public Image clubsButtonImage;
    public Image profileButtonImage;

    /// <summary>
    /// Resets all five icons to 25 by 25 first, then enlarges only the targeted one to 40 by 40; if
    /// TargetedTab is None or any unlisted value, every icon stays small.
    /// </summary>
    public void Invalidate()
    {
        var smallSize = new Vector2(25, 25);
        var bigSize = new Vector2(40, 40);

        shopButtonImage.rectTransform.sizeDelta = smallSize;
        noticeButtonImage.rectTransform.sizeDelta = smallSize;
        playButtonImage.rectTransform.sizeDelta = smallSize;
        clubsButtonImage.rectTransform.sizeDelta = smallSize;
        profileButtonImage.rectTransform.sizeDelta = smallSize;

        switch(tabLayout.TargetedTab)
        {
            case MenuScene.Tab.Shop:
                shopButtonImage.rectTransform.sizeDelta = bigSize;
                break;
            case MenuScene.Tab.Notice:
                noticeButtonImage.rectTransform.sizeDelta = bigSize;
                break;
            case MenuScene.Tab.Play:
                playButtonImage.rectTransform.sizeDelta = bigSize;
                break;
            case MenuScene.Tab.Clubs:
                clubsButtonImage.rectTransform.sizeDelta = bigSize;
                break;
            case MenuScene.Tab.Profile:
                profileButtonImage.rectTransform.sizeDelta = bigSize;
                break;
        }
    }

    #region BottomMenu button events
    public void ButtonClicked_shopTab()
    {
        tabLayout.MoveToShop();
    }

    public void ButtonClicked_noticeTab()
    {
        tabLayout.MoveToNotice();
    }

    public void ButtonClicked_playTab()
    {
        tabLayout.MoveToPlay();
    }

    public void ButtonClicked_clubsTab()
    {
        tabLayout.MoveToClubs();
    }

    public void ButtonClicked_profileTab()
    {
        tabLayout.MoveToProfile();
    }
    #endregion
}

/*
 * Slides the tab content to one of five tabs through an anchor mover, records the target tab, then
 * asks the bottom menu to redraw its highlight. Each MoveTo method sets TargetedTab before calling
 * the bottom menu's Invalidate, which reads it, so the icon follows the new tab.
 */
using UnityEngine;

public class MenuSceneUI_TabLayout : MonoBehaviour
{
    public MenuSceneUI_BottomMenu buttomMenu;
    public AnchorMover anchorMover;

    public GameObject shopTab;
    public GameObject noticeTab;
    public GameObject playTab;
    public GameObject clubsTab;
    public GameObject profileTab;

    public MenuScene.Tab TargetedTab { get; private set; }
    /// <summary>
    /// None throws; any value without a case does nothing and keeps the previous target.
    /// </summary>
    public void MoveTo(MenuScene.Tab tab, bool instant = false)
    {
        if (tab == MenuScene.Tab.None)
            throw new System.InvalidOperationException("Invalid tab to move to, can't be None");

        switch (tab)
        {
            case MenuScene.Tab.Shop: MoveToShop(instant); break;
            case MenuScene.Tab.Notice: MoveToNotice(instant); break;
            case MenuScene.Tab.Play: MoveToPlay(instant); break;
            case MenuScene.Tab.Clubs: MoveToClubs(instant); break;
            case MenuScene.Tab.Profile: MoveToProfile(instant); break;
        }
    }

    public void MoveToShop(bool instant = false)
    {
        TargetedTab = MenuScene.Tab.Shop;
        // From Shop to Profile the first argument steps from 0 to -4 and the second from 5 to 1,
        // one step per tab; instant is passed through to the mover.
        anchorMover.XMoveTo(0, 5, instant);
        buttomMenu.Invalidate();
    }

    public void MoveToNotice(bool instant = false)
    {
        TargetedTab = MenuScene.Tab.Notice;
        anchorMover.XMoveTo(-1, 4, instant);
        buttomMenu.Invalidate();
    }

    public void MoveToPlay(bool instant = false)
    {
        TargetedTab = MenuScene.Tab.Play;
        anchorMover.XMoveTo(-2, 3, instant);
        buttomMenu.Invalidate();
    }

    public void MoveToClubs(bool instant = false)
    {
        TargetedTab = MenuScene.Tab.Clubs;
        anchorMover.XMoveTo(-3, 2, instant);
        buttomMenu.Invalidate();
    }

    public void MoveToProfile(bool instant = false)
    {
        TargetedTab = MenuScene.Tab.Profile;
        anchorMover.XMoveTo(-4, 1, instant);
        buttomMenu.Invalidate();
    }
}

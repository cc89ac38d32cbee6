/*
 * Closes this menu, then asks MenuScene to create a club, which shows a notice instead when
 * creation is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using static RESTHub;

public class MenuSceneUI_AddClubMenu : MonoBehaviour, MenuSceneUI.IDialog
{
    public MenuScene menuScene;

    public void ButtonClicked_Create()
    {
        gameObject.SetActive(false);
        menuScene.CreateClub();
    }
}

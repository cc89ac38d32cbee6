/*
 * A two-step disband dialog for the club owner: retyping the club's alt id switches the layout
 * from validate to confirm, and confirming then sends the disband request.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_DisbandDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog
{
    public InputField idInput;
    public Text menu_admin_disband_clubidHint;

    public DynamicLayout dynamicLayout;

    public void Invalidate()
    {
        menu_admin_disband_clubidHint.text = "ID: " + club.alt_id;
    }

    void OnEnable()
    {
        idInput.text = null;
        dynamicLayout.Apply("validate");

        // For anyone but the owner, the dialog closes as soon as it opens.
        if (club.owner_id != Local.Cache.user.id)
        {
            gameObject.SetActive(false);
        }
    }

    public void ButtonClicked_Validate()
    {
        // This is an exact, case-sensitive match against the alt id shown by Invalidate.
        if (idInput.text == club.alt_id)
        {
            dynamicLayout.Apply("confirm");
        }
        else
        {
            NotificationUI.LocalizedShow("clubscene_admin_incorrectclubid", "Please type the correct club id");
        }
    }

    public void ButtonClicked_Confirm()
    {
        // Failure closes the dialog, and success only shows a notice.
        clubScene.Disband(
            success =>
            {
                NotificationUI.LocalizedShow("clubscene_admin_clubdisbanded", "Club disbanded");
            },
            fail =>
            {
                gameObject.SetActive(false);
            });
    }
}

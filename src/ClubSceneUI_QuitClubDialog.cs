/*
 * Guards leaving a club with a two-step dialog. The user must type the club's alt_id, which is
 * shown as a hint, before the confirm panel appears. Confirming hands off to clubScene.QuitClub.
 */
using static RESTHub;
using UnityEngine;
using UnityEngine.UI;
using static API999K;

//-----------------------------------------------------------------------------
// ClubSceneUI_QuitClubDialog
//-----------------------------------------------------------------------------

public class ClubSceneUI_QuitClubDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog {
    public GameObject validateQuit;
    public GameObject confirmQuit;
    public InputField idInput;
    public Text idHint;

    /// <summary>
    /// Each time the dialog opens it clears the typed ID and returns to the validation step, so an
    /// earlier confirmation never carries over.
    /// </summary>
    void OnEnable() {
        idInput.text = null;
        validateQuit.SetActive(true);
        confirmQuit.SetActive(false);
    }

    public void Invalidate() {
        idHint.text = "ID: " + this.club.alt_id;
    }
        
    // validateQuit ~onClicked
    public void ButtonClicked_Validate() {
        // The typed ID must match the club's alt_id exactly. Anything else shows the localized
        // error and keeps the confirm panel hidden.
        if (idInput.text == this.club.alt_id) {
            confirmQuit.SetActive(true);
        }
        else {
            NotificationUI.LocalizedShow("clubscene_admin_incorrectclubid", "Please type the correct club id");
        }
    }

    // confirmQuit ~onClicked
    public void ButtonClicked_Quit() {
        confirmQuit.SetActive(false);
        clubScene.QuitClub(
            (success) => {
            },
            (fail) => {
            }
        );
    }
}

/*
 * Edits the club's name, notice and picture. Enabling copies the club's current values into the
 * fields. Save sends the fields and any picked image's base64 to the scene, and closes the dialog
 * on success. The image button opens the photo picker and previews a picked texture until saving.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_ClubEditDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog, ClubSceneUI.ISubUI
{
    public FakeAvatar clubImage;
    public InputField clubName_Input;
    public InputField clubNotice_Input;

    /// <summary>
    /// Holds the picked image's base64 until Save; left unchanged when no image is picked.
    /// </summary>
    private string tempBrowsedTexture_Base64 = string.Empty;

    public void Invalidate()
    {
        clubImage.LoadAvatar(club);
        clubName_Input.text = club.display_name;
        clubNotice_Input.text = club.notice;
    }

    private void OnEnable()
    {
        Invalidate();
    }

    private void OnDisable()
    {
        // Reset on close so an image picked in an earlier session is not sent with a later save.
        tempBrowsedTexture_Base64 = null;
    }

    public void ButtonClicked_Save()
    {
        clubScene.EditClub(
            clubName_Input.text,
            clubNotice_Input.text,
            tempBrowsedTexture_Base64,
            edited =>
            {
                // On error the dialog stays open with the entered values.
                gameObject.SetActive(false);
            },
            error =>
            {

            });
    }

    public void ButtonClicked_Image()
    {
        PhotoPicker.instance.Open(
            ref tempBrowsedTexture_Base64,
            imagePick =>
            {
                // A pick without a texture leaves both the preview and the pending base64
                // unchanged.
                if (imagePick.texture != null)
                {
                    clubImage.SetTempTexture(imagePick.texture);
                    tempBrowsedTexture_Base64 = imagePick.base64;
                }
            });
    }
}

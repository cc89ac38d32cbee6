/*
 * Shows the cached user's avatar, name and alternate ID, and lets the user pick a photo whose
 * base64 data is uploaded as the new avatar. A loading overlay stays up for the duration of the
 * request.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSceneUI_ProfileEditDialog : MonoBehaviour, MenuSceneUI.ISubUI, MenuSceneUI.IDialog
{
    public FakeAvatar userImage;
    public Text displayName_Text;
    public Text userAltId_Text;
    
    /// <summary>
    /// Reads Local.Cache.user without a null check, so the cache must hold a user before this runs.
    /// </summary>
    public void Invalidate()
    {
        userImage.LoadAvatar(Local.Cache.user);
        displayName_Text.text = Local.Cache.user.display_name;
        userAltId_Text.text = Local.Cache.user.alt_id;
    }

    public void BrowseAvatar()
    {
        string path = string.Empty;
        PhotoPicker.instance.Open(ref path, (PhotoPicker.ImagePickResponse imagePick) =>
        {
            UploadImage(imagePick.base64);
        });
    }

    void UploadImage(string base64)
    {
        if (string.IsNullOrEmpty(base64))
            return;

        API999K.UploadRequest request = new API999K.UploadRequest();
        request.source = "ct";
        request.avatar = base64;

        LoadingUI.Show();
        API999K.UploadMe(request,
        (error) =>
        {
            Debug.Log(error);
            LoadingUI.Hide();
        },
        (response) =>
        {
            // The overlay is hidden on both the error and the success path; only success stores
            // the response locally.
            LoadingUI.Hide();
            Local.Store(response);
        }
        );
    }
}

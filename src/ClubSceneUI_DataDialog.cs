/*
 * Shows a feature-not-available notice each time the dialog is enabled, then closes it at once.
 */
using UnityEngine;

public class ClubSceneUI_DataDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog
{
    void OnEnable()
    {
        NotificationUI.LocalizedShow("global_featurenotavailable", "Feature not available");
        gameObject.SetActive(false);
    }

    public void Invalidate()
    {

    }
}

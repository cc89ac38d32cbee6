/*
 * Closes the how-to-play panel by deactivating its object.
 */
using UnityEngine;

public class HowToPlayUI : MonoBehaviour
{
    #region buttons api

    public void Close_Click()
    {
        this.gameObject.SetActive(false);
    }

    #endregion
}

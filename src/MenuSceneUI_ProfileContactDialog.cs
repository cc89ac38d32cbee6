/*
 * Writes the app version, prefixed with v, into its label on Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuSceneUI_ProfileContactDialog : MonoBehaviour, MenuSceneUI.IDialog
{
    public Text appVersion_Text;

    void Awake()
    {
        appVersion_Text.text = "v" + App.VERSION;
    }
}

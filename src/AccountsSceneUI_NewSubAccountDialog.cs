/*
 * Submits the typed name to AccountsScene.CreateNewAccount and hides the dialog only on success,
 * so a failed or rejected name leaves it open for another try.
 */
using UnityEngine;
using UnityEngine.UI;

public class AccountsSceneUI_NewSubAccountDialog : MonoBehaviour {
    public AccountsScene accountsScene;
    public InputField name_Input;

    private void Awake() {

    }

    #region UI
    public void Confirm() {
        this.accountsScene.CreateNewAccount(name_Input.text, (fail)=>{
            // Do Nothing
        }, (success)=>{
            gameObject.SetActive(false);
        });
    }
    #endregion
}

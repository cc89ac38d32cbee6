/*
 * One row of the account list: it shows a sub-account's avatar, name and alt_id, and on tap passes
 * its id, not alt_id, to the callback given in Setup.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class AccountsSceneUI_AccountItem : MonoBehaviour {
    public AvatarImage userImage;
    public Text nameText;
    public Text idText;

    private string id;
    private Action<string> callback;

    public void Setup(Local.State.User.SubAccount account, string display_name, string id, string alt_id, Action<string> callback) {
        this.id = id;
        this.callback = callback;
        this.userImage.LoadAvatar(account);
        this.nameText.text = display_name;
        this.idText.text = alt_id;
    }
    public void ButtonClicked_Info() {
		// Setup must have run first, since callback is only set there.
		callback(id);
	}
}

/*
 * Lets the user pick a game type and fill in a new-room form. One form is built for each
 * RoomGamePlay value except None, and only the selected form is visible. A submitted form's data
 * goes to clubScene.CreateRoom. Opening the dialog resets the tab toggles and rebuilds every form,
 * so no input survives between openings.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using static API999K;

//-----------------------------------------------------------------------------
// ClubSceneUI_RoomCreateDialog
//-----------------------------------------------------------------------------

public class ClubSceneUI_RoomCreateDialog : ClubSceneUI.SubUI, ClubSceneUI.IDialog {
    private static readonly RoomGamePlay DEFAULT_GAMEPLAY = RoomGamePlay.ninek;

    public Toggle defaultToggleButton;
    Toggle[] allToggles;

    public RectTransform formScrollView_contentRoot;
    public ClubSceneUI_NewRoomForm newRoomForm_Prefab;
    Dictionary<RoomGamePlay, ClubSceneUI_NewRoomForm> formInstancesCache = new Dictionary<RoomGamePlay, ClubSceneUI_NewRoomForm>();

    void Awake() {
        // Toggles are collected once with inactive children included, so toggles on hidden tabs
        // are also reset in OnEnable.
        allToggles = GetComponentsInChildren<Toggle>(true);
    }

    public void Invalidate() {
    }

    void OnEnable() {
        // To reset state of toggles
        for (int i = 0; i < allToggles.Length; ++i) {
            allToggles[i].isOn = allToggles[i] == defaultToggleButton;
        }
        RecreateForms();
    }

    void RecreateForms() {
        // destory old form
        for (int i = 0; i < formScrollView_contentRoot.childCount; i++) {
            Destroy(formScrollView_contentRoot.GetChild(i).gameObject);
        }
        formInstancesCache.Clear();

        // create new forms
        Array allGamePlays = Enum.GetValues(typeof(RoomGamePlay));
        foreach (RoomGamePlay gamePlay in allGamePlays) {
            if (gamePlay == RoomGamePlay.None)
                continue; // skip none

            ClubSceneUI_NewRoomForm form = Instantiate(newRoomForm_Prefab, formScrollView_contentRoot.transform, false);
            form.Init(gamePlay, CreateRoom_FormCallback);
            formInstancesCache.Add(gamePlay, form);
        }

        // show form
        ShowForm(DEFAULT_GAMEPLAY);
    }

    //View 
    public void CreateRoom_FormCallback (ClubSceneUI_NewRoomForm form) {
        // The dialog closes before the data is read, so a failed read leaves it closed with only a
        // 2.5 s notice. An exception thrown by FormData is handled the same way as a null result.
        this.gameObject.SetActive(false);
		NewRoomFormData formdata = null;
		try {
			formdata = form.FormData;
		} catch(Exception ex) {}

		if(formdata == null) {
			NotificationUI.Show("unable to create table", 2.5f);
			return;
		}
			
        clubScene.CreateRoom(formdata);
    }

    #region Switch View 
    void ShowForm(RoomGamePlay gameplay) {
        foreach (KeyValuePair<RoomGamePlay, ClubSceneUI_NewRoomForm> keyValue in formInstancesCache) {
            keyValue.Value.gameObject.SetActive(false);
        }

        // A gameplay that has no form in the cache, such as None, throws here.
        formInstancesCache[gameplay].gameObject.SetActive(true);
    }

    public void ButtonClicked_View_NineK() {
        ShowForm(RoomGamePlay.ninek);
    }
    public void ButtonClicked_View_PokDeng() {
        ShowForm(RoomGamePlay.pokdeng);
    }
    #endregion
}

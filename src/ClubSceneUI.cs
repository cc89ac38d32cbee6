/*
 * Coordinates the club screen's panels. Awake gathers every ISubUI and IDialog component beneath
 * this object, inactive ones included. Init then hides every dialog. Invalidate applies a layout
 * chosen by the scene's view, refreshes every sub-panel, then sets the pending-member badge. The
 * nested SubUI base gives panels read-through access to the scene's club id and club state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class ClubSceneUI : MonoBehaviour
{
    private List<ISubUI> subUis;
    private List<IDialog> dialogs;

    [Header("References")]
    public ClubScene clubScene;
    public DynamicLayout dynamicLayout;
    public DynamicLayout newMemberNoti_dynamicLayout;

    private void Awake()
    {
        subUis  = new List<ISubUI>();
        dialogs = new List<IDialog>();

        // Passing true includes inactive children, so dialogs that start hidden in the scene are
        // still collected.
        GetComponentsInChildren(true, subUis);
        GetComponentsInChildren(true, dialogs);
    }

    public void Init(Local.State.Club club)
    {
        foreach (var dialog in dialogs)
        {
            (dialog as MonoBehaviour).gameObject.SetActive(false);
        }
    }

    public void Invalidate()
    {
        // A view other than these three applies no layout, but the sub-panels and badge are still
        // refreshed.
        if (clubScene.View == ClubScene.ClubView.NonAdmin)
        {
            dynamicLayout.Apply("nonadmin");
        }
        else if (clubScene.View == ClubScene.ClubView.Admin)
        {
            dynamicLayout.Apply("admin");
        }
        else if (clubScene.View == ClubScene.ClubView.Agent)
        {
            dynamicLayout.Apply("agent");
        }

        foreach (var subUi in subUis)
        {
            subUi.Invalidate();
        }

        InvalidateNewMemberNoti();
    }

    public void InvalidateNewMemberNoti()
    {
        // A null pending list counts as empty, so the badge is turned off.
        if (clubScene.club.pending_members != null && clubScene.club.pending_members.Length > 0)
        {
            newMemberNoti_dynamicLayout.Apply("newmember_noti_on");
        }
        else
        {
            newMemberNoti_dynamicLayout.Apply("newmember_noti_off");
        }
    }

    public void ButtonClicked_Back()
    {
        clubScene.BackToMenu(false);
    }

    public class SubUI : MonoBehaviour
    {
        public ClubScene clubScene;

        /// <summary>
        /// Both properties read through clubScene on every access, so it must be assigned before a
        /// subclass uses them.
        /// </summary>
        protected string clubid
        {
            get
            {
                return clubScene.clubid;
            }
        }

        protected Local.State.Club club
        {
            get
            {
                return clubScene.club;
            }
        }
    }

    public interface ISubUI
    {
        void Invalidate();
    }
}

/*
 * Renders one turn action button. Set checks the server action against the parent TurnActionsUI,
 * picks its light sprite and localized label, and shows it, while Click routes the stored action
 * to the bet/raise panel or emits it through TurnActionsUI.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TurnActionUI : MonoBehaviour
{
    public TurnActionsUI turnActions;
    public Image lightImage;
    public Text text;
    [NonSerialized]
    public NineKVisController _controller;

    GambitPayload.ServerPayload_Action action;

    public void Set(GambitPayload.ServerPayload_Action action, API999K.RoomGamePlay gameplay)
    {
        // Rejects actions the parent does not accept.
        if (!turnActions.IsValidAction(action))
            throw new InvalidOperationException();
        this.action = action;
        lightImage.sprite = turnActions.GetLightSprite(action);
        int amount;
        // A call carrying an amount hint is labelled with that amount; in pokdeng a call without
        // it is labelled as a draw.
        if (action.name == "call" && action.FindHintInt("amount", out amount))
        {
            text.text = LocalizationService.Get("gameplay_action_callx", action.name, "amount", amount.ToString());
        }
        else if (action.name == "call" && gameplay == API999K.RoomGamePlay.pokdeng)
        {
            text.text = LocalizationService.Get("gameplay_action_draw", action.name);
        }
        else
        {
            text.text = LocalizationService.Get("gameplay_action_" + action.name, action.name);
        }

        Show();
    }

    private void OnEnable()
    {
        turnActions.PlayAppearAnimation();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Clear()
    {
        action = null;
        lightImage.sprite = null;
        text.text = null;
    }

    public void Click()
    {
        if (turnActions.IsBetRaiseAction(action))
        {
            if (turnActions.betRaise.gameObject.activeInHierarchy)
            {
                turnActions.betRaise.Action(action);
            }
            else
            {
                turnActions.betRaise.Show(action);
            }
        }
        else if (_controller.GambitClient.Info.gameplay == API999K.RoomGamePlay.pokdeng && action.name == "call")
        {
            // seen is 0 only with manual reveal on and autoplay off, e.g. manual reveal on with
            // autoplay on still sends 1.
            bool isManualReveal = ManualReveal.IsOn && !_controller.GambitClient.AutoPlay.IsOn;
            int seen = isManualReveal ? 0 : 1;
            turnActions.Emit(action, seen, "seen");
        }
        else
        {
            turnActions.Emit(action);
        }
    }
}

/*
 * Fills the local player's turn buttons from each controller state and sends the chosen action to
 * the server. Awake gives every child TurnActionUI the controller, hides them, and subscribes to
 * Changed and LocalChanged. A locally recorded play action, auto-play, a missing, folded or quit
 * self player, or another player's turn hides the row together with the bet/raise panel. Emit
 * records each successful action in the payload's localChanges and commits it. The remaining
 * public helpers map action names to a yes/no or a light sprite.
 */
using static API999K;
using UnityEngine;

public class TurnActionsUI : MonoBehaviour
{
    NineKVisController _controller;
    TurnActionUI[] turnActions;
    public MoveIn moveIn;
    public BetRaiseUI betRaise;

    public Sprite foldLight;
    public Sprite callLight;
    public Sprite checkLight;
    public Sprite betLight;
    public Sprite raiseLight;
    public Sprite allinLight;

    private void Awake()
    {
        _controller = GetComponentInParent<NineKVisController>();
        turnActions = GetComponentsInChildren<TurnActionUI>();
        foreach (var each in turnActions)
        {
            // Each slot receives the controller here, before any Set call can reach it.
            each._controller = _controller;
        }
        Hide();
        _controller.Changed += Control_Changed;
        _controller.LocalChanged += (payload) =>
        {
            CheckLocalAction(payload);
        };
    }
    bool CheckLocalAction(NineKPayload payload)
    {
        if (payload.localChanges.HasPlayAction)
        {
            Hide();
            return true;
        }
        return false;
    }
    void Control_Changed(NineKPayload.Change change)
    {
        var after = change.after;

        if (CheckLocalAction(after))
        {
            return;
        }

        if (_controller.GambitClient.AutoPlay.IsOn)
        {
            Hide();
            return;
        }

        var p = after.SelfPlayer;
        if (p == null || p.is_not_playing_or_folded || p.quit)
        {
            Hide();
            return;
        }

        if (p.IsCurrentTurn(_controller.GambitClient.Timer))
        {
            // j counts accepted actions in the order of p.acts, skipping names IsValidAction
            // rejects; acts [fold, call, raise] with two slots set fold and call, then log the
            // warning and drop raise.
            int j = 0;
            for (int i = 0; i < p.acts.Length; i++)
            {
                if (IsValidAction(p.acts[i]))
                {
                    if (j >= turnActions.Length)
                    {
                        Debug.LogWarning("not enough turn action object");
                        break;
                    }
                    turnActions[j++].Set(p.acts[i], _controller.GambitClient.Info.gameplay);
                }
            }
        }
        else
        {
            Hide();
        }
    }
    void _ShowActions()
    {
        for (int i = 0; i < turnActions.Length; i++)
        {
            turnActions[i].Show();
        }
    }
    public void Hide()
    {
        for (int i = 0; i < turnActions.Length; i++)
        {
            turnActions[i].Hide();
        }
        betRaise.Hide();
    }
    public void PlayAppearAnimation()
    {
        moveIn.PauseAndPlay(0.1f);
    }
    public void Emit(GambitPayload.ServerPayload_Action action, object param = null, string param_name = null)
    {
        // Local bookkeeping happens only when EmitAction reports success; on failure the buttons
        // stay as they are.
        bool success = _controller.GambitClient.MessengingDevice.EmitAction(action.name, param, param_name);
        if (success)
        {
            GambitPayload payload = _controller.GambitClient.MessengingDevice.ServerPayload;
            // The emitted name and the client timer's current time are stored so that later states
            // can tell which action was sent and when.
            payload.localChanges.emitted_turnaction = action.name;
            payload.localChanges.emitted_turnaction_timestamp = _controller.GambitClient.Timer.current_time;
            if (action.name == "bet" || action.name == "raise" || action.name == "call")
            {
                if (action.name == "call")
                {
                    // A call takes its amount from the self player's call hint and ignores param;
                    // without a hint, bet is left unchanged.
                    if (_controller.Current.SelfPlayer.FindActionHint("call", "amount", out int amount))
                    {
                        payload.localChanges.bet = amount;
                    }
                }
                else if (param != null)
                {
                    // param must be a boxed int for this unboxing cast, otherwise it throws
                    // InvalidCastException; raising with 200 stores a bet of 200.
                    payload.localChanges.bet = (int)param;
                }
            }
            // Commit runs before Hide, and Hide also closes the bet/raise panel.
            payload.localChanges.Commit();
            Hide();
        }
    }

    public bool IsBetRaiseAction(GambitPayload.ServerPayload_Action action)
    {
        return action.name == "bet" || action.name == "raise";
    }
    /// <summary>
    /// Only these six names become buttons in Control_Changed; any other server action is skipped.
    /// </summary>
    public bool IsValidAction(GambitPayload.ServerPayload_Action action)
    {
        return action.name == "fold"
        || action.name == "call"
        || action.name == "check"
        || action.name == "bet"
        || action.name == "raise"
        || action.name == "allin";
    }

    public Sprite GetLightSprite(GambitPayload.ServerPayload_Action action)
    {
        switch (action.name)
        {
            case "fold":
                return foldLight;
            case "call":
                return callLight;
            case "check":
                return checkLight;
            case "bet":
                return betLight;
            case "raise":
                return raiseLight;
            case "allin":
                return allinLight;
        }
        // Any name without a dedicated sprite, including the invalid ones, yields null.
        return null;
    }
}

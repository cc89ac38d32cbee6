/*
 * Holds one action the player chose ahead of their turn and sends it when the turn arrives. Set
 * stores the choice and, for CALLX, remembers the current call amount. Update revalidates the
 * choice every frame. When the payload says it is the local player's turn, TryEmitPreAction maps
 * the choice to a concrete action for the room's gameplay, emits it, records it in the payload's
 * local changes and resets. OnSet, OnReset and OnEmitted notify listeners.
 */
using System;
using UnityEngine;
using static API999K;

public class GambitPreAction : MonoBehaviour
{
    public enum PreAction
    {
        None,
        FC,
        CALLX,
        CALLANY,
        CHECK,
        DRAW
    }

    public event System.Action<PreAction> OnSet;
    public event System.Action<GambitPreAction> OnReset;
    public event System.Action<string> OnEmitted;

    public PreAction SavedPreAction { get; private set; }

    private GambitClient _gambitClient;
    /// <summary>
    /// The call amount seen when CALLX was set, and 0 for any other choice.
    /// </summary>
    private int _savedCallAmountHint;

    private void Awake()
    {
        _gambitClient = GetComponent<GambitClient>();
        SavedPreAction = PreAction.None;
        _savedCallAmountHint = 0;
    }

    private void Update()
    {
        if (SavedPreAction != PreAction.None)
        {
            Validate();
            var payload = _gambitClient.MessengingDevice.ServerPayload;
            if (payload != null && payload.IsSelfTurn(_gambitClient.Timer))
            {
                TryEmitPreAction();
            }
        }
    }

    private bool GetCallAmountHint(out int callAmountHint)
    {
        var payload = _gambitClient.MessengingDevice.ServerPayload;
        callAmountHint = 0;
        // This returns false, with the hint at 0, when there is no payload or the player has no
        // call amount hint.
        return payload != null && payload.SelfPlayerBase.FindActionHint("call", "amount", out callAmountHint);
    }

    public bool IsSet { get { return SavedPreAction != PreAction.None; } }

    public void Reset()
    {
        SavedPreAction = PreAction.None;
        _savedCallAmountHint = 0;
        if (OnReset != null)
            OnReset(this);
    }

    public void Set(PreAction preAction)
    {
        SavedPreAction = preAction;
        if (preAction == PreAction.CALLX)
        {
            // If no hint is found, the saved amount becomes 0.
            GetCallAmountHint(out _savedCallAmountHint);
        }
        if (OnSet != null)
            OnSet(preAction);
    }

    public bool Validate()
    {
        var validated = true;
        var amountHint = 0;

        if (SavedPreAction == PreAction.CALLX)
        {
            // Example: CALLX is set while the call hint is 200; if the hint rises to 400, the
            // choice is dropped. If the hint can't be read, the check passes.
            if (GetCallAmountHint(out amountHint) && _savedCallAmountHint != amountHint)
            {
                Debug.Log("Preaction Validate fail");
                validated = false;
            }
        }

        if (!validated)
            Reset();
        return validated;
    }

    public bool TryEmitPreAction()
    {
        // A failed validation has already reset the choice inside Validate.
        if (!Validate())
            return false;

        var payload = _gambitClient.MessengingDevice.ServerPayload;
        if (payload == null) return false;

        string actionTobeEmit = null;
        int? amount = null;

        if (_gambitClient.Info.gameplay == RoomGamePlay.ninek)
        {
            // FC checks when checking is allowed and folds otherwise. CALLX and CALLANY prefer
            // check, then call, then all-in, and fold as a last resort.
            if (SavedPreAction == PreAction.FC)
            {
                if (payload.IsValidAction("check"))
                    actionTobeEmit = "check";
                else
                    actionTobeEmit = "fold";
            }
            else if (SavedPreAction == PreAction.CALLX || SavedPreAction == PreAction.CALLANY)
            {
                if (payload.IsValidAction("check"))
                    actionTobeEmit = "check";
                else if (payload.IsValidAction("call"))
                    actionTobeEmit = "call";
                else if (payload.IsValidAction("allin"))
                    actionTobeEmit = "allin";
                else
                    actionTobeEmit = "fold";
            }
        }
        else if (_gambitClient.Info.gameplay == RoomGamePlay.pokdeng)
        {
            // In pokdeng, CHECK falls back to fold, and DRAW sends call or folds.
            if (SavedPreAction == PreAction.CHECK)
            {
                if (payload.IsValidAction("check"))
                    actionTobeEmit = "check";
                else
                    actionTobeEmit = "fold";
            }
            else if (SavedPreAction == PreAction.DRAW)
            {
                if (payload.IsValidAction("call"))
                {
                    actionTobeEmit = "call";
                    // The amount is 0 when manual reveal is on and autoplay is off, and 1
                    // otherwise. It is sent with the extra "seen" argument.
                    var isManualReveal = ManualReveal.IsOn && !_gambitClient.AutoPlay.IsOn;
                    amount = isManualReveal ? 0 : 1;
                }
                else
                    actionTobeEmit = "fold";
            }
        }

        // When the gameplay or the choice matches no branch, actionTobeEmit stays null and nothing
        // is sent.
        var emitted = false;
        if (!string.IsNullOrEmpty(actionTobeEmit))
        {
            if (!amount.HasValue)
                emitted = _gambitClient.MessengingDevice.EmitAction(actionTobeEmit, null);
            else
                emitted = _gambitClient.MessengingDevice.EmitAction(actionTobeEmit, amount.Value, "seen");
        }

        if (emitted)
        {
            _gambitClient.MessengingDevice.ServerPayload.localChanges.emitted_preaction = actionTobeEmit;
            _gambitClient.MessengingDevice.ServerPayload.localChanges.emitted_preaction_timestamp = _gambitClient.Timer.current_time;
            if (OnEmitted != null) OnEmitted(actionTobeEmit);
        }

        // The choice is cleared whether or not the emit succeeded, so a failed emit is not
        // retried.
        Reset();
        return emitted;
    }
}

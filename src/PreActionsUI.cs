/*
 * Shows or hides the row of PreActionUI slots offered while another player holds the turn. Awake
 * collects the child slots, hides them, builds a round_animator command that Update drives every
 * frame, and subscribes to the controller. Start labels the slots for the room's gameplay. Changed
 * events decide whether the show command is enabled. LocalChanged, and the same check inside
 * Control_Changed, hide the row as soon as a play action is recorded locally.
 */
using static API999K;
using UnityEngine;
using static GambitPreAction;

public class PreActionsUI : MonoBehaviour
{
    public MoveIn moveIn;
    NineKVisController _controller;
    PreActionUI[] preActions;
    InLineAnim<PreActionsUI> round_animator;
    InLineAnim<PreActionsUI>.Command show_anim;
    int _animating_startround;
    int _animating_finishround;
    private void Awake()
    {
        preActions = GetComponentsInChildren<PreActionUI>();
        _Hide();

        round_animator = new InLineAnim<PreActionsUI>();
        // The show command starts disabled, so nothing appears until Control_Changed enables it.
        show_anim = round_animator.AddCommand(this, 0, 0.25f, PreActionsUI.PreActionShowAnimation);
        show_anim.Enabled = false;

        _controller = GetComponentInParent<NineKVisController>();
        _controller.Changed += Control_Changed;
        _controller.LocalChanged += (payload) =>
        {
            CheckLocalAction(payload);
        };
    }
    void Start()
    {
        // pokdeng fills only two slots. A slot still at PreAction.None is skipped by _Show.
        if (_controller.GambitClient.Info.gameplay == RoomGamePlay.ninek)
        {
            preActions[0].Set(PreAction.FC, "gameplay_action_fc");
            preActions[1].Set(PreAction.CALLX, "gameplay_action_check");
            preActions[2].Set(PreAction.CALLANY, "gameplay_action_callany");
        }
        else if (_controller.GambitClient.Info.gameplay == RoomGamePlay.pokdeng)
        {
            preActions[0].Set(PreAction.CHECK, "gameplay_action_check");
            preActions[1].Set(PreAction.DRAW, "gameplay_action_draw");
        }
    }
    void Update()
    {
        // The round bounds stored by Control_Changed and the client timer are passed on every
        // frame; while show_anim is disabled the slots stay as _Hide left them.
        round_animator.Process(_animating_startround, _animating_finishround, _controller.GambitClient.Timer);
    }

    /// <summary>
    /// Returns true when localChanges holds a play action, after turning the show command off and
    /// hiding every slot; callers stop processing on true.
    /// </summary>
    bool CheckLocalAction(NineKPayload payload)
    {
        if (payload.localChanges.HasPlayAction)
        {
            show_anim.Enabled = false;
            _Hide();
            return true;
        }
        return false;
    }
    void Control_Changed(NineKPayload.Change change)
    {
        var after = change.after;

        // A locally recorded play action overrides server state, so the row stays hidden and the
        // stored round bounds are not updated.
        if (CheckLocalAction(after))
        {
            return;
        }

        _animating_startround = after.srt;
        _animating_finishround = after.frt;

        if (_controller.GambitClient.AutoPlay.IsOn)
        {
            ToggleHide();
            return;
        }

        // The row is wanted only when self is a competitor still in the hand, the turn belongs to
        // someone else, the round has not ended, an action is possible and self has not quit;
        // every other case falls through to ToggleHide.
        if (after.gs.IsCompetitor(after.SelfPlayerID)
            && after.SelfPlayer.is_playing_and_not_folded)
        {
            if (after.gs.CurrentTurnPlayer(_controller.GambitClient.Timer) != after.SelfPlayer
                && !after.IsEnded
                && after.HasPossibleAction && !after.SelfPlayer.quit)
            {
                if (_controller.GambitClient.Info.gameplay == RoomGamePlay.ninek)
                {
                    // Slot 1 is relabelled per state: a call hint of 50 gives callx with "amount"
                    // set to "50", a check option reverts to the plain check label, and with
                    // neither the previous label stays.
                    if (after.SelfPlayer.FindActionHint("call", "amount", out int amount))
                    {
                        preActions[1].Set(GambitPreAction.PreAction.CALLX, "gameplay_action_callx", new string[] { "amount", amount.ToString() });
                    }
                    else if (after.SelfPlayer.FindAction("check") != null)
                    {
                        preActions[1].Set(GambitPreAction.PreAction.CALLX, "gameplay_action_check");
                    }
                }
                // Enabling does not show the slots at once; PreActionShowAnimation decides
                // visibility from the animation progress.
                show_anim.Enabled = true;
                return;
            }
        }
        ToggleHide();
    }

    public void ToggleHide()
    {
        show_anim.Enabled = false;
        _Hide();
    }
    static void PreActionShowAnimation(PreActionsUI preActions, float stateTimeLapsed, float stateTimeLapsedPercent)
    {
        // Progress below 0 or at or beyond 1 shows the slots, anything in between hides them: 0.5
        // keeps them hidden, 1.0 shows them.
        if (stateTimeLapsedPercent < 0 || stateTimeLapsedPercent >= 1)
        {
            preActions._Show();
        }
        else
        {
            preActions._Hide();
        }
    }
    void _Show()
    {
        for (int i = 0; i < preActions.Length; i++)
        {
            if (preActions[i].PreAction == PreAction.None)
            {
                continue;
            }
            preActions[i].Show();
        }
    }
    void _Hide()
    {
        for (int i = 0; i < preActions.Length; i++)
        {
            preActions[i].Hide();
        }
    }

    public void PlayAppearAnimation()
    {
        // Same slide-in as TurnActionsUI but with a 0.25 value instead of 0.1.
        moveIn.PauseAndPlay(0.25f);
    }
}

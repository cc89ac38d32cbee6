/*
 * Shows one seat's name, avatar, chip count, turn timer, status lines and dim overlay. Name and
 * avatar arrive through a player meta subscription, which Show replaces on every call and Hide or
 * OnDestroy release. Two animators run from the client timer: a turn flip timed from the player's
 * start line and deadline, and a chip count-up timed from the round. Status lines are collected in
 * a list during a frame and written as one text in LateUpdate, after which the list is emptied.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using static API999K;


public class ProfileUI : MonoBehaviour
{
    public FakeAvatar avatar;
    public Text nameText;
    public Text currencyText;
    public Text statusText;
    public TimerUI timer;
    public Sprite guestSprite;
    public Image dim;

    InLineAnim<ProfileUI> turn_animator;
    InLineAnim<ProfileUI> round_animator;
    InLineAnim<ProfileUI>.Command flip_anim;
    InLineAnim<ProfileUI>.Command earn_anim;

    int _animating_startline;
    int _animating_deadline;
    int _animating_startround;
    int _animating_finishround;
    float _animating_current_chips;
    float _animating_previous_chips;

    int flipsound_played_startline = 0;

    NineKVisController _control;
    GambitPlayerMetaService.Subscription _subscription;
    ChairUI chair;
    bool destroyed;

    void Awake()
    {
        chair = GetComponentInParent<ChairUI>();
        _control = GetComponentInParent<NineKVisController>();

        turn_animator = new InLineAnim<ProfileUI>();
        flip_anim = turn_animator.AddCommand(this, 0, 0.25f, TurnFlipAnimation);
        // No turn to flip until Show, which may come before any payload does.
        flip_anim.Enabled = false;

        round_animator = new InLineAnim<ProfileUI>();
        const float dealPeriod = 1.2f + 0.6f;
        // The earn count-up runs from 1.8 to 2.0 of the round, after the deal period.
        earn_anim = round_animator.AddCommand(this, dealPeriod, dealPeriod + 0.2f, EarnChipAnimation);
    }

    /// <summary>
    /// Emptied after each render, so callers push their lines again on every Show.
    /// </summary>
    List<string> statusTexts = new List<string>();

    void OnEnable()
    {
        statusTexts.Clear();
        this.statusText.text = null;
    }

    void OnDestroy()
    {
        destroyed = true;

        if (_subscription != null)
        {
            _subscription.Unsubscribe();
            _subscription = null;
        }
    }

    void Update()
    {
        turn_animator.Process(_animating_startline, _animating_deadline, _control.GambitClient.Timer);
        round_animator.Process(_animating_startround, _animating_finishround, _control.GambitClient.Timer);
    }

    int lastStatusFrame;
    int renderedStatusFrame;
    void LateUpdate()
    {
        // Rebuilds only in frames where a line was pushed or removed; a removal alone rerenders
        // what is left, so removing the only line clears the text.
        if (renderedStatusFrame != lastStatusFrame)
        {
            renderedStatusFrame = lastStatusFrame;
            
            var builder = new StringBuilder();
            foreach (var status in statusTexts)
            {
                builder.AppendLine(status);
            }
            this.statusText.text = builder.ToString();

            statusTexts.Clear();
        }
    }

    public void PushStatus(string status)
    {
        statusTexts.Add(status);
        lastStatusFrame = Time.frameCount;
    }

    public void RemoveStatus(string status)
    {
        // List.Remove drops only the first equal entry; a line pushed twice in a frame shows
        // twice.
        statusTexts.Remove(status);
        lastStatusFrame = Time.frameCount;
    }

    void MetaChange(GambitPlayerMetaService.Meta meta)
    {
        // A callback that arrives after destruction must not touch the destroyed Text and avatar.
        if (destroyed) return;
        this.nameText.text = meta.display_name;
        this.avatar.LoadAvatar(meta.id, meta.facebook_id, meta.avatar_source, meta.avatar_custom_id, meta.avatar_builtin_id, meta.avatar_timestamp);
    }
    public void Show(NineKPayload payload, NineKPayload.NineKPlayer player)
    {
        if (_subscription != null)
        {
            _subscription.Unsubscribe();
            _subscription = null;
        }
        // Unsubscribing first keeps at most one live subscription per profile.
        _subscription = _control.GambitClient.PlayerMetaService.Subscribe(player.id, MetaChange);

        // Non-competitors show no chip count.
        currencyText.text = payload.gs.IsCompetitor(player.id) ? player.ch_int.ToString() : null;

        timer.Show(payload, player);


        this._animating_startline = player.sl;
        this._animating_deadline = player.dl;

        this._animating_startround = payload.srt;
        this._animating_finishround = payload.frt;

        this._animating_current_chips = player.ch_int;
        this._animating_previous_chips = player.ch_p_int;


        earn_anim.Enabled = payload.gs.HasWinner;
        flip_anim.Enabled = payload.gs.CurrentTurnPlayer(_control.GambitClient.Timer) == player;
        // A flip left unfinished would otherwise leave the profile squeezed.
        if (!flip_anim.Enabled)
        {
            gameObject.transform.localScale = Vector3.one;
        }

        if (player.quit)
        {
            // PlayerUI sets the dim before calling Show, so a quitting player stays dimmed.
            this.DimOn();
            PushStatus(LocalizationService.Get("gameplay_action_status_standing", "(Standing)"));
        }

        if (payload.SelfPlayer == player)
        {
            var toppingup = payload.SelfPlayer.tp.amo;
            string toppingupText = LocalizationService.Get("action_topping_up", "Topping up...");

            // Pushed on each Show while a top-up amount is pending; removing it marks the frame,
            // so the text rerenders without it.
            if (toppingup > 0)
            {
                PushStatus(toppingupText);
            }
            else
            {
                RemoveStatus(toppingupText);
            }
        }

        if (_control.GambitClient.Info.gameplay == RoomGamePlay.pokdeng && player.camo == 3)
        {
            if (payload.SelfPlayer != player)
            {
                var checkingText = LocalizationService.Get("action_manual_revealing", "Revealing...");
                // Other pokdeng players holding three cards show "Revealing..." until their seen
                // flag is set or the game ends.
                if(player.seen || payload.IsEnded)
                {
                    RemoveStatus(checkingText);
                }
                else
                {
                    PushStatus(checkingText);
                }
            }
        }


    }

    public void Hide()
    {

        if (_subscription != null)
        {
            _subscription.Unsubscribe();
            _subscription = null;
        }
        // Hide leaves the dim overlay and the status lines as they are.
        avatar.SetDefaultGuestTexture();
        nameText.text = null;
        currencyText.text = null;
        timer.Hide();
    }

    public void DimOn()
    {
        this.dim.gameObject.SetActive(true);
    }

    public void DimOff()
    {
        this.dim.gameObject.SetActive(false);
    }

    static void TurnFlipAnimation(ProfileUI profile, float stateTimeLapsed, float stateTimeLapsedPercent)
    {
        if (stateTimeLapsedPercent < 0 || stateTimeLapsedPercent >= 1)
        {
            profile.gameObject.transform.localScale = Vector3.one;
            return;
        }
       

        // Reads the seat's player from the latest payload rather than from the one given to Show.
        var player = profile._control.Current.gs.comp[profile.chair.Slot];
        var isCurrentFlipper = player.Exists;
        // The turn sound plays once per start line, using "myturn" for the local player.
        if (isCurrentFlipper && profile.flipsound_played_startline != player.sl)
        {
            profile.flipsound_played_startline = player.sl;
            if (player.id == profile._control.Current.SelfPlayerID)
            {
                GambitSoundPlayer.instance.PlaySound("myturn", false);
            }
            else
            {
                GambitSoundPlayer.instance.PlaySound("turn", false);
            }
        }
     
        // The profile widens from zero to full width as the turn begins.
        profile.gameObject.transform.localScale = new Vector3(Mathf.SmoothStep(0, 1, stateTimeLapsedPercent), 1, 1);
    }

    static void EarnChipAnimation(ProfileUI profile, float stateTimeLapsed, float stateTimeLapsedPercent)
    {
        float prev = profile._animating_previous_chips;
        float curr = profile._animating_current_chips;

        if (stateTimeLapsedPercent < 0)
        {
            profile.currencyText.text = prev.ToString();
            return;
        }

        // Example: from 1000 to 1500 at 50% gives 1250; past the window SmoothStep stays at 1500.
        var t = Mathf.SmoothStep(prev, curr, stateTimeLapsedPercent);
        // The clamp keeps the count between the old and new values, in either order.
        var clamped = Mathf.Clamp((int)t, Math.Min(prev, curr), Math.Max(prev, curr));
        profile.currencyText.text = clamped.ToString();
    }
}

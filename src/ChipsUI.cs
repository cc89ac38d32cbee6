/*
 * Shows one seat's current bet as a chip count and animates a chip flying from the seat to the pot
 * and back. Show sets the text, the round start and finish times, and which of the two timed
 * commands run. Update then repositions the view every frame and drives the animator with the
 * client timer. For the local player's seat, Update also adds a pending bet to the last committed
 * one. Animation is skipped entirely in pokdeng rooms.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChipsUI : MonoBehaviour
{
    public Image box;
    public Image image;
    public Text chipsText;
    public Image movingChip;
    public PotsUI pots;


    private ChairUI chairUI;
    private NineKVisController _control;
    /// <summary>
    /// Read once in Awake, so the room's gameplay mode is fixed for this object's life.
    /// </summary>
    private API999K.RoomGamePlay gamePlay;


    void Awake()
    {
        chairUI = GetComponentInParent<ChairUI>();
        _control = GetComponentInParent<NineKVisController>();


        animator = new InLineAnim<ChipsUI>();
        // Place chip runs over 0 to 0.5 and earn chip over 1.5 to 2.0 of the times given to
        // Process; the callbacks treat a percent below 0, or at 1 or above, as outside their
        // window.
        placechip_anim = animator.AddCommand(this, 0, 0.5f, PlaceChipAnimation);
        earnchip_anim = animator.AddCommand(this, 1.5f, 1.5f + 0.5f, EarnChipAnimation);

        gamePlay = _control.GambitClient.Info.gameplay;
    }

    void Update()
    {
        if (_control.Current != null)
            UpdatePosition(_control.Current);


        if (gamePlay != API999K.RoomGamePlay.pokdeng)
            animator.Process(_animating_startround, _animating_finishround, _control.GambitClient.Timer);
        

        var payload = _control.Current;

        if (payload == null)
            return;

        if (payload.localChanges.bet.HasValue && payload.SelfPlayer.slot == chairUI.Slot)
        {
            var bets = payload.SelfPlayer.bets;
            // With no committed bet yet the pending bet is shown alone.
            var currentBet = bets.Length > 0 ? bets[bets.Length - 1] : 0;
            // Example: committed bets [100, 50] and a pending 20 show "70".
            chipsText.text = (currentBet + payload.localChanges.bet.Value).ToString();
            box.gameObject.SetActive(true);
        }
    }

    void UpdatePosition(NineKPayload payload)
    {
        /* REPOSITION CHIP UI */
        float pos = this.chairUI.VirtualSlot / payload.gs.comp.Length;
        // The box and moving chip get the opposite rotation, cancelling the parent's, so they keep
        // their screen orientation while the whole view turns with the seat.
        gameObject.transform.localRotation = Quaternion.Euler(0, 0, -360f * pos);
        this.box.gameObject.transform.localRotation = Quaternion.Euler(0, 0, 360f * pos);
        this.movingChip.gameObject.transform.localRotation = Quaternion.Euler(0, 0, 360f * pos);
    }

    public void Show(NineKPayload payload, NineKPayload.NineKPlayer player)
    {
  
        UpdatePosition(payload);


        if (player.bets == null || player.bets.Length == 0)
        {
            Hide();
            return;
        }

        
        int amount = player.bets[player.bets.Length - 1];

        // A last bet of zero or below hides the box, the same as having no bets.
        if (amount > 0)
        {
            chipsText.text = amount.ToString();
            box.gameObject.SetActive(true);
        }
        else
        {
            Hide();
        }


        this._animating_startround = payload.srt;
        this._animating_finishround = payload.frt;

        // The previous bet being positive means a chip was placed this round; a single entry has
        // no previous bet.
        placechip_anim.Enabled = player.bets.Length > 1 && player.bets[player.bets.Length - 2] > 0;
        // Earning only runs for a player holding a winning pot once the game has a winner.
        earnchip_anim.Enabled = payload.gs.HasWinner && payload.gs.HasWinningPot(player);
    }

    public void Hide()
    {
        // The moving chip is left as the animations set it.
        chipsText.text = null;
        box.gameObject.SetActive(false);
    }

    InLineAnim<ChipsUI> animator;
    InLineAnim<ChipsUI>.Command placechip_anim;
    InLineAnim<ChipsUI>.Command earnchip_anim;



    int _animating_startround;
    int _animating_finishround;


    static void PlaceChipAnimation(ChipsUI chips, float stateTimeLapsed, float stateTimeLapsedPercent)
    {
        if (stateTimeLapsedPercent < 0 || stateTimeLapsedPercent >= 1)
        {
            chips.movingChip.gameObject.SetActive(false);
            return;
        }


        // The gather sound plays once per round, keyed by the round start time; a start time equal
        // to the field's initial 0 never plays it.
        if (chips.placechipsound_played_roundstarttime != chips._animating_startround)
        {
            chips.placechipsound_played_roundstarttime = chips._animating_startround;
            GambitSoundPlayer.instance.PlaySound("gatherchips", true);
        }

        chips.movingChip.gameObject.SetActive(true);
        chips.movingChip.gameObject.transform.position = Vector3.Lerp(chips.image.transform.position, chips.pots.transform.position, Mathf.SmoothStep(0, 1, stateTimeLapsedPercent));
    }

    int placechipsound_played_roundstarttime = 0;

    static void EarnChipAnimation(ChipsUI chips, float stateTimeLapsed, float stateTimeLapsedPercent)
    {
        if (stateTimeLapsedPercent < 0 || stateTimeLapsedPercent >= 1)
        {
            // Before its window the chip is left as PlaceChipAnimation set it; only after the
            // window does this hide it.
            if (stateTimeLapsedPercent >= 1)
                chips.movingChip.gameObject.SetActive(false);
            return;
        }

        if (chips.earnchipsound_played_roundstarttime != chips._animating_startround)
        {
            chips.earnchipsound_played_roundstarttime = chips._animating_startround;

            if (chips.chairUI.Slot == chips._control.Current.SelfPlayer.slot)
            {
                GambitSoundPlayer.instance.PlaySound("getchips_me", true);
            }
            else
            {
                GambitSoundPlayer.instance.PlaySound("getchips_other", true);
            }
        }

        chips.movingChip.gameObject.SetActive(true);
        chips.movingChip.gameObject.transform.position = Vector3.Lerp(chips.pots.transform.position, chips.transform.position, Mathf.SmoothStep(0, 1, stateTimeLapsedPercent));
    }

    int earnchipsound_played_roundstarttime = 0;
}

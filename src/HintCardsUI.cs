/*
 * Shows an opponent's card backs, as many as player.camo, and flattens them when that player's
 * cards are revealed at game end. Show picks how many backs are active and whether the reveal
 * command runs. Update feeds the stored round times and the client timer to the animator.
 */
using UnityEngine;

public class HintCardsUI : MonoBehaviour
{

    public HintCardUI[] hintCards { get; private set; }

    NineKVisController _control;
    void Awake()
    {
        hintCards = GetComponentsInChildren<HintCardUI>();
        Hide();
        _control = GetComponentInParent<NineKVisController>();


        animator = new InLineAnim<HintCardsUI>();
        // Disabled until Show decides that this opponent's cards are being revealed.
        reveal_anim = animator.AddCommand(this, 0.6f, 0.6f + 0.1f, RevealCardAnimation);
        reveal_anim.Enabled = false;
    }

    void Update()
    {
        animator.Process(_animating_startround, _animating_finishround, _control.GambitClient.Timer);
    }

    public void Show(NineKPayload payload, NineKPayload.NineKPlayer player)
    {

        if (payload.SelfPlayer == player)
        {
            Hide();
            return;
        }

        // Ended pokdeng games show no backs at all.
        if(_control.GambitClient.Info.gameplay == API999K.RoomGamePlay.pokdeng && payload.IsEnded == true)
        {
            Hide();
            return;
        }

        this._animating_startround = payload.srt;
        this._animating_finishround = payload.frt;

        // The reveal needs an ended game and known cards for this player.
        reveal_anim.Enabled = player != payload.SelfPlayer && payload.IsEnded && player.cards != null;
        // Without the reveal the backs get back their full width, flattened by an earlier reveal.
        if (!reveal_anim.Enabled)
            RevealCardAnimation(this, 0, 0);
        ShowActives(player.camo);
    }

    void ShowActives(int count)
    {
        // A count above the number of child objects is clamped and logged, so at most
        // hintCards.Length backs show.
        if (count > hintCards.Length)
        {
            Debug.LogWarning("not enough hint card object");
            count = hintCards.Length;
        }

        for (int i = 0; i < count; i++)
        {
            hintCards[i].gameObject.SetActive(true);
        }
        for (int i = count; i < hintCards.Length; i++)
        {
            hintCards[i].gameObject.SetActive(false);
        }
    }

    public void Hide()
    {
        for (int i = 0; i < hintCards.Length; i++)
        {
            hintCards[i].gameObject.SetActive(false);
        }
    }

    InLineAnim<HintCardsUI> animator;
    InLineAnim<HintCardsUI>.Command reveal_anim;


    int _animating_startround;
    int _animating_finishround;

    static void RevealCardAnimation(HintCardsUI hintCards, float stateTimeLapsed, float stateTimeLapsedPercent)
    {
        // A step rather than a tween: any time past the window start sets width 0, and 0 or before
        // restores width 1.
        var scale = stateTimeLapsedPercent > 0 ? 0 : 1;
        for (int i = 0; i < hintCards.hintCards.Length; i++)
        {
            hintCards.hintCards[i].gameObject.transform.localScale = new Vector3(scale, 1, 1);
        }
    }
}

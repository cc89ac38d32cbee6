/*
 * Animates dealing up to three cards from a spawn point to one seat and, in pokdeng rooms, drives
 * the card-reveal overlay for that seat. Each card has its own animator, with a draw command
 * followed by a receive command that widens the matching card and hint-card images. The three
 * animators differ only in the bias passed to Process each frame. Show stores the round times,
 * card count and biases, and in pokdeng it replaces or creates a CardsRevealer. The last card's
 * draw callback starts the reveal once its flight ends, and EndReveal records the revealed hand,
 * removes the overlay and sends a "seen" action.
 */
using UnityEngine;

public class MovingCardsUI : MonoBehaviour
{
    public CardsUI cards;
    public HintCardsUI hintCards;

    [Header("ANIM RES")]
    public GameObject cardSpawnPoint;
    public CardsRevealer cardsRevealerPrefab;
    public GameObject cardsRevealerRoot;


    PlayerUI player;
    ChairUI chair;
    MovingCardUI[] movingCards;
    NineKVisController _control;

    void Awake()
    {
        _control = GetComponentInParent<NineKVisController>();
        
        player = GetComponentInParent<PlayerUI>();
        chair = GetComponentInParent<ChairUI>();
        // Includes inactive children; the code below expects at least three.
        movingCards = GetComponentsInChildren<MovingCardUI>(true);
        for (int i = 0; i < movingCards.Length; i++)
            movingCards[i].index = i;

        float leadTime = 0;
        float actualPeriod = 0.3f;
        float overlapTime = 0.2f;
        float endOffset = 0.1f;

        anim0 = new InLineAnim<MovingCardUI>();
        anim0.AddCommand(movingCards[0], leadTime + actualPeriod * 0, leadTime + actualPeriod * 1, MovingDrawCardAnimation);
        // With these values the draw runs over 0 to 0.3 and the receive over 0.1 to 0.5, so each
        // card starts widening 0.2 before its flight ends.
        anim0.AddCommand(movingCards[0], leadTime + actualPeriod * 1 - overlapTime, leadTime + actualPeriod * 2 - overlapTime + endOffset, ReceiveCardAnimation);

        anim1 = new InLineAnim<MovingCardUI>();
        anim1.AddCommand(movingCards[1], leadTime + actualPeriod * 0, leadTime + actualPeriod * 1, MovingDrawCardAnimation);
        anim1.AddCommand(movingCards[1], leadTime + actualPeriod * 1 - overlapTime, leadTime + actualPeriod * 2 - overlapTime + endOffset, ReceiveCardAnimation);

        anim2 = new InLineAnim<MovingCardUI>();
        anim2.AddCommand(movingCards[2], leadTime + actualPeriod * 0, leadTime + actualPeriod * 1, MovingDrawCardAnimation);
        anim2.AddCommand(movingCards[2], leadTime + actualPeriod * 1 - overlapTime, leadTime + actualPeriod * 2 - overlapTime + endOffset, ReceiveCardAnimation);


        this.Hide();
    }

    void Update()
    {
        // Every card gets 0.2 on top of its own bias from Show.
        anim0.Process(_animating_startround, _animating_finishround, _control.GambitClient.Timer, _animating_bias0 + 0.2f);
        anim1.Process(_animating_startround, _animating_finishround, _control.GambitClient.Timer, _animating_bias1 + 0.2f);
        anim2.Process(_animating_startround, _animating_finishround, _control.GambitClient.Timer, _animating_bias2 + 0.2f);
    }

    public void Show(NineKPayload payload, NineKPayload.NineKPlayer player)
    {
        if (player.is_folded)
        {
            this.Hide();
            return;
        }

        if (player.camo == 0)
        {
            this.Hide();
            return;
        }


        anim0.Enabled = true;
        anim1.Enabled = true;
        anim2.Enabled = true;

        this._animating_startround = payload.srt;
        this._animating_finishround = payload.frt;
        this._animating_cardamount = player.camo;


        this._game_ended = payload.IsEnded;


        var orderCount = payload.gs.DrawingCardOrder(player);
        var nonFoldCount = payload.gs.NonFoldCompetitorsCount;
        this._animating_bias0 = orderCount * 0.1f;
        // Cards 0 and 2 share the player's drawing order, while card 1 comes one step per
        // non-folded competitor later. Example: order 2 with 4 non-folded players gives 0.2, 0.6
        // and 0.2 before the 0.2 added in Update.
        this._animating_bias1 = (orderCount + nonFoldCount) * 0.1f;
        this._animating_bias2 = orderCount * 0.1f;

        // Hide deactivates this object, which stops Update, so Show must reactivate it.
        this.gameObject.SetActive(true);


        //Reset for Pokdeng since we use 2 card animation only
        if (_control.GambitClient.Info.gameplay == API999K.RoomGamePlay.pokdeng)
        {
            //on Pokdeng 3 card player, animate only 3rd card after 2,nd card done
            bool isIndependant3rdCardAnimation = (this._animating_cardamount == 3 && payload.ct == player.dl);
            if (isIndependant3rdCardAnimation)
            {
                // The third card then gets its own window, from ct to ct + 2, with no bias.
                this._animating_startround = payload.ct;
                this._animating_finishround = _animating_startround + 2;
                this._animating_bias2 = 0;
            }


            if (cardsRevealer != null)
            {
                // A pending revealer is closed when the game has ended, or when the card count, gi
                // or ri differs from the hand it was made for.
                if (_game_ended || reveal_camo != player.camo || reveal_gi != payload.gi || (reveal_gi == payload.gi && reveal_ri != payload.ri))
                    EndReveal();
            }
            if (payload.IsValidToReveal(_control, player, reveal_gi, reveal_ri, reveal_camo))
            {
                // These mark the hand the new revealer belongs to, and are compared above on the
                // next Show.
                reveal_gi = payload.gi;
                reveal_ri = payload.ri;
                reveal_camo = player.camo;
                cardsRevealer = GameObject.Instantiate(cardsRevealerPrefab, this.cardsRevealerRoot.transform, false);
                cardsRevealer.SetCards(player.cards);
                // Kept inactive until the last card's flight ends.
                cardsRevealer.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Identify the hand the current revealer was made for; EndReveal copies them into the
    /// revealed_ fields, which the properties expose.
    /// </summary>
    int reveal_gi = -1;
    int reveal_ri = -1;
    int reveal_camo;

    int revealed_gi = -1;
    int revealed_ri = -1;
    int revealed_camo;

    void PlayRevealAnimation()
    {
        if(_control.GambitClient.Info.gameplay == API999K.RoomGamePlay.pokdeng)
        {
            //update only when current show that cards
            if (cardsRevealer != null && !cardsRevealer.gameObject.activeSelf)
            {
                // Activating it at once makes later calls, which come every frame after the last
                // flight, skip this block.
                cardsRevealer.gameObject.SetActive(true);
                cardsRevealer.PlayRevealAnimation_Auto(EndReveal);
            }
        }
    }

    public void EndReveal()
    {
        // These are copied even when no revealer exists, so a game-end call still marks the hand
        // as revealed.
        revealed_gi = reveal_gi;
        revealed_ri = reveal_ri;
        revealed_camo = reveal_camo;
        if (cardsRevealer != null)
        {
            if (cardsRevealer.gameObject.activeSelf)
            {
                // A revealer already animating out is left to its own callback.
                if (!cardsRevealer.isAnimatingOut)
                {
                    cards.UnshowBack();
                    var revealer = cardsRevealer;
                    cardsRevealer.AnimateOut(() =>
                    {
                        // A revealer made for a newer hand meanwhile is left alone.
                        if (cardsRevealer != revealer)
                            return;
                        cardsRevealer = null;
                        _control.GambitClient.MessengingDevice.EmitAction("seen", null, string.Empty, null, string.Empty);
                    });
                }
            }
            else
            {
                cards.UnshowBack();
                // A revealer that was never shown is destroyed at once, without an out animation.
                Destroy(cardsRevealer.gameObject);
                cardsRevealer = null;
                _control.GambitClient.MessengingDevice.EmitAction("seen", null, string.Empty, null, string.Empty);
     
            }
        }
    }

    public void Hide()
    {
        anim0.Enabled = false;
        anim1.Enabled = false;
        anim2.Enabled = false;

        this._animating_startround = 0;
        this._animating_finishround = 0;
        this._animating_cardamount = 0;
        this._animating_bias0 = 0;
        this._animating_bias1 = 0;
        this._animating_bias2 = 0;

        this.gameObject.SetActive(false);
    }

    public int RevealedGameIndex
    {
        get { return revealed_gi; }
    }

    public int RevealedRoundIndex
    {
        get { return revealed_ri; }
    }

    public int RevealedCardsAmount
    {
        get { return revealed_camo; }
    }

    InLineAnim<MovingCardUI> anim0;
    InLineAnim<MovingCardUI> anim1;
    InLineAnim<MovingCardUI> anim2;


    int _animating_startround;
    int _animating_finishround;
    int _animating_cardamount;
    int _self_startround;

    float _animating_bias0;
    float _animating_bias1;
    float _animating_bias2;

    bool _game_ended;
    CardsRevealer cardsRevealer;

    /// <summary>
    /// Per card index, the round start for which the deal or flip sound last played.
    /// </summary>
    int[] drawsound_played_startround = new int[3];
    int[] flipsound_played_startround = new int[3];

    void MovingDrawCardAnimation(MovingCardUI movingCard, float stateTimeLapsed, float stateTimeLapsedPercent)
    {
        // After the game ends no card flies; a pending reveal is closed instead.
        if (_game_ended)
        {
            if (cardsRevealer != null)
                EndReveal();
            return;
        }

        // With three cards only the third flies; cards 0 and 1 do nothing here.
        if(_animating_cardamount == 3 && movingCard.index != 2)
        {
            return;
        }


        // The sound checks come before the window check, so a frame already past 40% or 90%, even
        // after the window, still plays the sound once for this round.
        if ((stateTimeLapsedPercent >= 0.4f) && drawsound_played_startround[movingCard.index] != _animating_startround)
        {
            drawsound_played_startround[movingCard.index] = _animating_startround;
            GambitSoundPlayer.instance.PlaySound("deal", false);
        }


        // The flip sound only plays on the local player's own seat while that player is in play.
        if (stateTimeLapsedPercent >= 0.9f && _control.Current.SelfPlayer.play && _control.Current.SelfPlayer.slot == chair.Slot && flipsound_played_startround[movingCard.index] != _animating_startround)
        {
            flipsound_played_startround[movingCard.index] = _animating_startround;
            GambitSoundPlayer.instance.PlaySound("flip", false);
        }


        if (stateTimeLapsedPercent < 0 || stateTimeLapsedPercent >= 1)
        {
            if (stateTimeLapsedPercent > 0.9f)
            {
                // Once the last card's flight is over, the reveal overlay starts; this also runs
                // on each later frame.
                if ((_animating_cardamount == 2 && movingCard.index == 1) || (_animating_cardamount == 3 && movingCard.index == 2))
                {
                    PlayRevealAnimation();
                }
            }
            else if (stateTimeLapsedPercent > 2)
            {
                if (cardsRevealer != null 
                    && !cardsRevealer.gameObject.activeSelf)
                {
                    EndReveal();
                }
            }
            movingCard.image.gameObject.SetActive(false);
            return;
        }

        movingCard.image.gameObject.SetActive(true);
        movingCard.image.transform.position = Vector3.Lerp(cardSpawnPoint.transform.position, player.transform.position, Mathf.SmoothStep(0, 1, stateTimeLapsedPercent));
    }

    void ReceiveCardAnimation(MovingCardUI movingCard, float stateTimeLapsed, float stateTimeLapsedPercent)
    {
        if (_game_ended)
            return;


        // A two-card hand keeps the third slot collapsed to zero width.
        if (_animating_cardamount == 2 && movingCard.index == 2)
        {
            cards.cards[movingCard.index].gameObject.transform.localScale = new Vector3(0, 1, 1);
            hintCards.hintCards[movingCard.index].gameObject.transform.localScale = new Vector3(0, 1, 1);
            return;
        }
        // In a three-card hand the first two stay at full width while the third widens.
        if (_animating_cardamount == 3 && movingCard.index != 2)
        {
            cards.cards[movingCard.index].gameObject.transform.localScale = Vector3.one;
            hintCards.hintCards[movingCard.index].gameObject.transform.localScale = Vector3.one;
            return;
        }


        if (stateTimeLapsedPercent < 0)
        {
            cards.cards[movingCard.index].gameObject.transform.localScale = new Vector3(0, 1, 1);
            hintCards.hintCards[movingCard.index].gameObject.transform.localScale = new Vector3(0, 1, 1);
            return;
        }
        if (stateTimeLapsedPercent >= 1)
        {
            cards.cards[movingCard.index].gameObject.transform.localScale = Vector3.one;
            hintCards.hintCards[movingCard.index].gameObject.transform.localScale = Vector3.one;
            return;
        }

        // SmoothStep eases the width in: at 50% the cards are at half width, and at 25% about
        // 0.16.
        var scale = Mathf.SmoothStep(0, 1, stateTimeLapsedPercent);
        cards.cards[movingCard.index].gameObject.transform.localScale = new Vector3(scale, 1, 1);
        hintCards.hintCards[movingCard.index].gameObject.transform.localScale = new Vector3(scale, 1, 1);
    }
}

using UnityEngine;

/// <summary>
/// The face-up cards at a seat: one CardUI per card the player holds and whose face is known (the
/// own hand, or others' hands once shown). In pokdeng, while the own hand waits for a manual
/// reveal (the same test MovingCardsUI uses to start one), it lies face down until the reveal ends
/// (UnshowBack).
/// </summary>
public class CardsUI : MonoBehaviour
{
    NineKVisController _control;
    CardUI[] _cardUIs;
    int[] _cards;
    int _camo;
    int _gi;
    int _ri;
    bool _back;
    int unshownGi = -1;
    int unshownRi = -1;
    int unshownCamo;

    /// <summary>
    /// The CardUI children in hierarchy order (inactive ones included), found on first use.
    /// </summary>
    public CardUI[] cards
    {
        get
        {
            if (_cardUIs == null)
            {
                _cardUIs = GetComponentsInChildren<CardUI>(true);
                for (int i = 0; i < _cardUIs.Length; i++)
                {
                    _cardUIs[i].index = i;
                }
            }
            return _cardUIs;
        }
    }

    public void Show(NineKPayload payload, NineKPayload.NineKPlayer player)
    {
        if (_control == null) _control = GetComponentInParent<NineKVisController>();
        bool pokdeng = _control.GambitClient.Info.gameplay == API999K.RoomGamePlay.pokdeng;
        _back = pokdeng && payload.IsValidToReveal(_control, player, unshownGi, unshownRi, unshownCamo);
        _cards = player.cards;
        _camo = player.camo;
        _gi = payload.gi;
        _ri = payload.ri;
        ShowCards();
    }

    public void Hide()
    {
        _cards = null;
        ShowCards();
    }

    /// <summary>
    /// Turns the held hand face up for the rest of this hand.
    /// </summary>
    public void UnshowBack()
    {
        unshownGi = _gi;
        unshownRi = _ri;
        unshownCamo = _camo;
        _back = false;
        ShowCards();
    }

    void ShowCards()
    {
        for (int i = 0; i < cards.Length; i++)
        {
            if (_cards != null && i < _camo && i < _cards.Length)
            {
                // -1 is no card, which CardUI shows as the back.
                cards[i].Show(_back ? -1 : _cards[i]);
            }
            else
            {
                cards[i].Hide();
            }
        }
    }
}

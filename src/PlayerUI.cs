/*
 * Fans one seat's payload out to its profile, chips, winner, badge, hint cards, cards, moving
 * cards and win/loss views, or hides them all when the seat is empty. It also dims the profile,
 * preferring the payload's local changes over the player's last recorded action.
 */
using UnityEngine;

public class PlayerUI : MonoBehaviour
{
    public ProfileUI profile;
    public ChipsUI chips;
    public WinnerUI winner;
    public BadgeUI badge;
    public HintCardsUI hintCards;
    public CardsUI cards;
    public MovingCardsUI movingCards;
    public WinLossUI winLoss;

    ChairUI chair;
    NineKVisController _controller;

    void Awake()
    {
        chair = GetComponentInParent<ChairUI>();
        _controller = GetComponentInParent<NineKVisController>();

        // Local changes redraw the dim without waiting for a full Show.
        this._controller.LocalChanged += (NineKPayload payload) =>
        {
            CheckLocalDim(payload);
        };
    }

    /// <summary>
    /// Returns true when a local change decided the dim, so Show skips the server action; a pending
    /// sit dims the chosen seat.
    /// </summary>
    bool CheckLocalDim(NineKPayload payload)
    {
        if (payload.localChanges.HasPlayAction)
        {
            if (chair.Slot == payload.SelfPlayer.slot)
            {
                UpdateDim(payload.localChanges.PlayAction);
                return true;
            }
        }
        else if (payload.localChanges.sitSlot.HasValue)
        {
            if (chair.Slot == payload.localChanges.sitSlot.Value)
            {
                DimOn();
                return true;
            }
        }
        return false;
    }

    public void Show(NineKPayload payload, NineKPayload.NineKPlayer player)
    {
        if (!player.Exists)
        {
            Hide();
            return;
        }

        if (!CheckLocalDim(payload))
            UpdateDim(player.act.name);

        profile.Show(payload, player);
        chips.Show(payload, player);
        winner.Show(payload, player);
        badge.Show(payload, player);
        hintCards.Show(payload, player);
        cards.Show(payload, player);
        movingCards.Show(payload, player);
        winLoss.Show(payload, player);

        // Activated last, after every child view has been updated.
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        profile.Hide();
        chips.Hide();
        winner.Hide();
        badge.Hide();
        hintCards.Hide();
        cards.Hide();
        movingCards.Hide();
        winLoss.Hide();

        gameObject.SetActive(false);
    }

    void UpdateDim(string action)
    {
        // Only "fold" dims; any other action name, null included, clears the dim.
        if (action == "fold")
        {
            DimOn();
        }
        else
        {
            DimOff();
        }
    }

    void DimOn()
    {
        profile.DimOn();
    }

    void DimOff()
    {
        profile.DimOff();
    }

}

/*
 * While switched on, plays one automatic action per pokdeng round once it is the local player's
 * turn with more than a second left. Update remembers the game and round indices it last acted on,
 * so each round is handled once. ExecutePokdengAutoplay scores the two held cards modulo 10 and
 * emits call or check through the messaging device, but only when the payload lists that action as
 * valid.
 */
using static API999K;
using UnityEngine;

public class GambitAutoPlay : MonoBehaviour
{
    public bool IsOn { get; set; }
    private GambitClient _gambitClient;
    private int lastAutoplayed_GameIndex;
    private int lastAutoplayed_RoundIndex;

    private void Awake()
    {
        _gambitClient = GetComponent<GambitClient>();
        // -1 marks that no round has been played yet, so the first round seen always counts as
        // new.
        lastAutoplayed_GameIndex = -1;
        lastAutoplayed_RoundIndex = -1;
        IsOn = false;
    }

    private void Update()
    {
        if (IsOn)
        {
            var payload = _gambitClient.MessengingDevice.ServerPayload;
            if (payload != null && _gambitClient.Info.gameplay == RoomGamePlay.pokdeng && !payload.IsEnded)
            {
                if (payload.gi != lastAutoplayed_GameIndex || payload.ri != lastAutoplayed_RoundIndex)
                {
                    var selfTurnPassed = 0f;
                    // The time left is the turn length minus the time already passed, and it must
                    // exceed one second. When this fails the indices are not recorded, so the next
                    // frame tries again.
                    if (payload.IsSelfTurn(_gambitClient.Timer, out selfTurnPassed) && payload.self_deadline - payload.self_startline - selfTurnPassed > 1f)
                    {
                        ExecutePokdengAutoplay(payload);
                        lastAutoplayed_GameIndex = payload.gi;
                        lastAutoplayed_RoundIndex = payload.ri;
                    }
                }
            }
        }
    }

    private void ExecutePokdengAutoplay(GambitPayload payload)
    {
        var pokdengPayload = (NineKPayload)payload;
        if (pokdengPayload != null)
        {
            // A hand of any other size emits nothing, yet Update still marks the round as handled.
            if (pokdengPayload.SelfPlayer.cards.Length == 2)
            {
                var cardA = CardDisplay.GetCardScore(pokdengPayload.SelfPlayer.cards[0]);
                var cardB = CardDisplay.GetCardScore(pokdengPayload.SelfPlayer.cards[1]);
                // Example: a 7 and an 8 score 15, giving a pontoon of 5, so the hand checks; a 1
                // and a 2 give 3, so it calls.
                var pontoon = (cardA + cardB) % 10;
                if (pontoon <= 3)
                {
                    if (payload.IsValidAction("call"))
                        _gambitClient.MessengingDevice.EmitAction("call", null);
                }
                else if (pontoon == 4)
                {
                    var sameSuit = CardDisplay.GetSuit(pokdengPayload.SelfPlayer.cards[0]) == CardDisplay.GetSuit(pokdengPayload.SelfPlayer.cards[1]);
                    var sameNumber = CardDisplay.GetNumber(pokdengPayload.SelfPlayer.cards[0]) == CardDisplay.GetNumber(pokdengPayload.SelfPlayer.cards[1]);
                    // With exactly 4 points, a pair or two cards of one suit check; any other pair
                    // of cards calls.
                    if (sameNumber || sameSuit)
                    {
                        if (payload.IsValidAction("check"))
                            _gambitClient.MessengingDevice.EmitAction("check", null);
                    }
                    else if (payload.IsValidAction("call"))
                        _gambitClient.MessengingDevice.EmitAction("call", null);
                }
                else
                {
                    if (payload.IsValidAction("check"))
                        _gambitClient.MessengingDevice.EmitAction("check", null);
                }
            }
        }
    }
}

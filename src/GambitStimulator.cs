/*
 * Sends the server a "stimulate" action when the round's finish time has passed but the table is
 * still running, with at least two competitors or an ended game. After each emit it waits five
 * seconds before checking again. TooManyAttempts reports four or more emits in a row.
 */
using UnityEngine;

public class GambitStimulator : MonoBehaviour
{
    public bool TooManyAttempts { get { return stimulateCount >= TOO_MANY_ATTEMPTS; } }

    private const int TOO_MANY_ATTEMPTS = 4;
    private const int STIMULATE_OFFSET = 5;

    private bool NeedStimulate
    {
        get
        {
            var payload = _gambitClient.MessengingDevice.ServerPayload;
            if (payload == null) { return false; }

            var now = _gambitClient.Timer.current_time;
            var tfrt = _gambitClient.Timer.finish_round_time;

            // Both times come from the GambitTimer clock.
            if (now <= tfrt) { return false; }
            if (!payload.GameState.IsTableStart) { return false; }

            return payload.GameState.CompetitorsCount >= 2 || payload.IsEnded;
        }
    }

    private double stimulateCountdown;
    private int stimulateCount;

    private GambitClient _gambitClient;

    private void Awake()
    {
        _gambitClient = GetComponent<GambitClient>();
        if (_gambitClient == null)
        {
            throw new System.InvalidOperationException("GambitStimulator must be child of GambitClient");
        }
    }

    private void Update()
    {
        if (stimulateCountdown <= 0)
        {
            if (NeedStimulate)
            {
                Debug.Log("** STIMULATE SERVER  **");
                _gambitClient.MessengingDevice.EmitAction("stimulate", null);
                stimulateCountdown = STIMULATE_OFFSET;
                stimulateCount += 1;
            }
            else
            {
                // The count resets only after the countdown has run out and stimulation is no
                // longer needed.
                stimulateCount = 0;
            }
        }
        else
        {
            stimulateCountdown -= Time.smoothDeltaTime;
        }


    }
}

/*
 * Advances a local game clock by frame time and, once the player has acted, holds it 0.01 s before
 * the player's deadline.
 */
using UnityEngine;

public class GambitTimer : MonoBehaviour
{
    public double current_time = 0;
    public int start_round_time = 0;
    public int finish_round_time = 0;

    public double round_time_passed { get { return current_time - start_round_time; } }

    private GambitClient _client;

    private void Awake()
    {
        _client = GetComponent<GambitClient>();
    }

    private void Update()
    {
        current_time += Time.deltaTime;

        var payload = _client.MessengingDevice.ServerPayload;
        // Only after a local play action is the clock kept from reaching the deadline.
        if (payload != null && payload.localChanges.HasPlayAction)
        {
            if (current_time >= payload.self_deadline)
                current_time = payload.self_deadline - 0.01;
        }
    }
}

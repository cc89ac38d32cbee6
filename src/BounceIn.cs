using UnityEngine;

/// <summary>
/// Pops an item in: its scale grows from 0 past full size and settles back to 1 over duration
/// seconds, after a delay during which it stays at 0.
/// </summary>
public class BounceIn : MonoBehaviour
{
    public float duration = 0.4f;
    public float overshoot = 0.15f;

    float delayLeft;
    float elapsed;
    bool playing;

    public void PauseAndPlay(float delay)
    {
        transform.localScale = new Vector3(0, 0, 1);
        delayLeft = delay;
        elapsed = 0;
        playing = true;
    }

    public void FastForwadToFinish()
    {
        playing = false;
        transform.localScale = Vector3.one;
    }

    void Update()
    {
        if (!playing) return;
        if (delayLeft > 0)
        {
            delayLeft -= Time.deltaTime;
            return;
        }
        elapsed += Time.deltaTime;
        float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
        // Up to 1 + overshoot in the first 60 % of the time, then back down to 1.
        float scale = t < 0.6f
            ? Mathf.SmoothStep(0, 1 + overshoot, t / 0.6f)
            : Mathf.SmoothStep(1 + overshoot, 1, (t - 0.6f) / 0.4f);
        transform.localScale = new Vector3(scale, scale, 1);
        if (t >= 1) FastForwadToFinish();
    }
}

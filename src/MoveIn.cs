using UnityEngine;

/// <summary>
/// Slides a panel into its place: PauseAndPlay puts it offset away from where it was laid out,
/// holds it there for the delay, then eases it back over duration seconds.
/// </summary>
public class MoveIn : MonoBehaviour
{
    public Vector2 offset = new Vector2(0, -200);
    public float duration = 0.25f;

    Vector2 home;
    bool homeKnown;
    float delayLeft;
    float elapsed;
    bool playing;

    public void PauseAndPlay(float delay)
    {
        var rect = transform as RectTransform;
        // The laid-out place is taken once, so a replay during a move still ends at home.
        if (!homeKnown)
        {
            home = rect.anchoredPosition;
            homeKnown = true;
        }
        rect.anchoredPosition = new Vector2(home.x + offset.x, home.y + offset.y);
        delayLeft = delay;
        elapsed = 0;
        playing = true;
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
        float s = Mathf.SmoothStep(1, 0, t);
        (transform as RectTransform).anchoredPosition = new Vector2(home.x + offset.x * s, home.y + offset.y * s);
        if (t >= 1) playing = false;
    }
}

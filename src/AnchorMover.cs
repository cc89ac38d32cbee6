using UnityEngine;

/// <summary>
/// Slides a RectTransform sideways by its anchors: XMoveTo sets anchorMin.x and anchorMax.x, at
/// once or eased over duration seconds after a delay. A menu strip five screens wide uses
/// (0, 5) for its first tab and (-4, 1) for its last; a row slides in from (1, 2) to (0, 1).
/// </summary>
public class AnchorMover : MonoBehaviour
{
    public float duration = 0.25f;

    float fromMinX, fromMaxX, toMinX, toMaxX;
    float delayLeft;
    float elapsed;
    bool moving;
    bool started;

    /// <summary>
    /// A new call replaces a move still waiting or running; an instant one stops it.
    /// </summary>
    public void XMoveTo(float minX, float maxX, bool instant, float delay = 0)
    {
        toMinX = minX;
        toMaxX = maxX;
        if (instant)
        {
            moving = false;
            SetAnchorsX(minX, maxX);
            return;
        }
        delayLeft = delay;
        elapsed = 0;
        started = false;
        moving = true;
    }

    void Update()
    {
        if (!moving) return;
        if (delayLeft > 0)
        {
            delayLeft -= Time.deltaTime;
            return;
        }
        var rect = transform as RectTransform;
        if (!started)
        {
            // The move starts from wherever the anchors are when the delay ends.
            fromMinX = rect.anchorMin.x;
            fromMaxX = rect.anchorMax.x;
            started = true;
        }
        elapsed += Time.deltaTime;
        float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
        float s = Mathf.SmoothStep(0, 1, t);
        SetAnchorsX(fromMinX + (toMinX - fromMinX) * s, fromMaxX + (toMaxX - fromMaxX) * s);
        if (t >= 1) moving = false;
    }

    void SetAnchorsX(float minX, float maxX)
    {
        var rect = transform as RectTransform;
        rect.anchorMin = new Vector2(minX, rect.anchorMin.y);
        rect.anchorMax = new Vector2(maxX, rect.anchorMax.y);
    }
}

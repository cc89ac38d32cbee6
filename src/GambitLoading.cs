/*
 * Decides each frame whether a loading indicator should show. It always shows when the connection
 * looks lost, shows once an emit has been pending for a second, and is hidden otherwise. IsTooLong
 * flags an emit pending for over seven seconds.
 */
using UnityEngine;

public class GambitLoading : MonoBehaviour
{
    private const double TOO_LONG_MILLIS = 7000;
    private const double DELAY_SHOW_MILLIS = 1000;

    /// <summary>
    /// Milliseconds since lastEmitTime, measured on the Epoch clock.
    /// </summary>
    public double elapsedTime { get { return Epoch.CurrentMilliSec() - lastEmitTime; } }
    public bool IsTooLong { get { return emitting && elapsedTime > TOO_LONG_MILLIS; } }

    public bool showLoading;
    public bool emitting;
    public double lastEmitTime;

    private GambitClient _client;

    private void Awake()
    {
        _client = GetComponentInParent<GambitClient>();
    }

    private void Update()
    {
        if (_client.MessengingDevice.LikelyToLost)
        {
            showLoading = true;
        }
        else if (emitting)
        {
            showLoading = elapsedTime >= DELAY_SHOW_MILLIS;
        }
        else
        {
            showLoading = false;
        }
    }
}

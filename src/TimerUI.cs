/*
 * Draws a turn countdown ring for one seat and plays a warning sound on the local user's own turn.
 * Show starts or stops the animation from the player's turn start and deadline. Update fills the
 * ring from the client timer each frame, and any local play action stops it at once through
 * LocalChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using static API999K;

public class TimerUI : MonoBehaviour
{

    /// <summary>
    /// FAKE_SPEEDUP shortens the displayed duration, so the ring fills before the real deadline.
    /// PRE_WARNING_SOUND is compared with the real time left.
    /// </summary>
    public const int FAKE_SPEEDUP = 5;
    public const int PRE_WARNING_SOUND = 9;


    public Image progressLine;
    public Image progressOverlay;
    public GameObject glareRoot;
    public Image glare;

    NineKVisController _control;
    ChairUI chair;

    bool _animating;
    int _animating_startline;
    int _animating_deadline;
    /// <summary>
    /// Start line of the turn that last played the warning, so the sound plays once per turn.
    /// </summary>
    int warningsound_played_startline;

    void Awake()
    {
        chair = GetComponentInParent<ChairUI>();
        _control = GetComponentInParent<NineKVisController>();
        _control.LocalChanged += (payload) => CheckLocalAction(payload);
    }

    bool CheckLocalAction(NineKPayload payload)
    {
        if (payload.localChanges.HasPlayAction)
        {
            _animating = false;
            _animating_startline = 0;
            _animating_deadline = 0;
            Hide();
            return true;
        }
        return false;
    }

    public void Show(NineKPayload payload, NineKPayload.NineKPlayer player)
    {
        if (CheckLocalAction(payload))
        {
            return;
        }

        if (player.IsCurrentTurn(_control.GambitClient.Timer))
        {
            _animating = true;
            _animating_startline = player.sl;
            _animating_deadline = player.dl;
            _Show();
        } else
        {
            _animating = false;
            _animating_startline = 0;
            _animating_deadline = 0;
            Hide();
        }
    }

    void Update()
    {
        if (_animating)
        {
            int durationTime = _animating_deadline - _animating_startline;
            double elapsedTime = _control.GambitClient.Timer.current_time - _animating_startline;
            // With start 100 and deadline 130, the ring is full at 125. At 112.5 it reads 12.5/25
            // = 0.5.
            float progress = Mathf.Clamp01((float) (elapsedTime / (durationTime - FAKE_SPEEDUP)));
            progressLine.fillAmount = progress;
            progressOverlay.fillAmount = progress;
			glareRoot.transform.rotation = Quaternion.Euler(0, 0, -360 * progress);
			glare.transform.Rotate(0, 0, Time.smoothDeltaTime * -135);
			// Pulses between 0.85 and 1.15 with a two-second period.
			float glarescale = 1 + (Mathf.Sin(Time.time * 180 * Mathf.Deg2Rad) * 0.15f);
			glare.transform.localScale = new Vector3(glarescale, glarescale, 1);
            double timeLeft = durationTime - elapsedTime;
            if (timeLeft <= PRE_WARNING_SOUND)
            {
                NineKPayload.NineKPlayer player = _control.Current.gs.comp[chair.Slot];
                // Plays only on the local user's own seat, which is read from the current payload
                // through the parent chair's slot.
                if (warningsound_played_startline != player.sl && player.id == _control.Current.SelfPlayerID)
                {
                    warningsound_played_startline = player.sl;
                    GambitSoundPlayer.instance.PlaySound("timesup", false);
                }
            }
        }
    }

    void _Show()
    {
        progressLine.gameObject.SetActive(true);
        progressOverlay.gameObject.SetActive(true);
        glareRoot.SetActive(true);
    }

    public void Hide()
    {
        progressLine.gameObject.SetActive(false);
        progressOverlay.gameObject.SetActive(false);
        glareRoot.SetActive(false);
    }
}

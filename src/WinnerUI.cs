/*
 * Pops in a winner badge on a winning seat, timed by the round timer. Show enables the single
 * animator command only for winners. Update drives that command, whose AddCommand bounds are 1.5
 * and 1.75.
 */
using UnityEngine;
using UnityEngine.UI;
using static API999K;

public class WinnerUI : MonoBehaviour
{

	public Image image;
	public Text text;

	NineKVisController _control;

	InLineAnim<WinnerUI> animator;
	InLineAnim<WinnerUI>.Command winner_anim;

	int _animating_startround;
    int _animating_finishround;

	void Awake()
	{
		_control = GetComponentInParent<NineKVisController>();
		animator = new InLineAnim<WinnerUI>();
		winner_anim = animator.AddCommand(this, 1.5f, 1.75f, WinnerAnimation);
	}

	void Update()
	{
        animator.Process(_animating_startround, _animating_finishround, _control.GambitClient.Timer, 0f);
	}

	public void Show(NineKPayload payload, NineKPayload.NineKPlayer player)
	{
		_animating_startround = payload.srt;
		_animating_finishround = payload.frt;
		winner_anim.Enabled = player.win;
		if (!player.win)
		{
			image.gameObject.SetActive(false);
			text.gameObject.SetActive(false);
		}
	}

	public void Hide()
	{
		image.gameObject.SetActive(false);
		text.gameObject.SetActive(false);
	}

	static void WinnerAnimation(WinnerUI winner, float stateTimeLapsed, float stateTimeLapsedPercent)
	{
		// A negative percent keeps the badge hidden.
		if (stateTimeLapsedPercent < 0)
		{
			winner.image.gameObject.SetActive(false);
			winner.text.gameObject.SetActive(false);
			return;
		}
		float xy = Mathf.SmoothStep(0, 1, stateTimeLapsedPercent);
        // Keeps the scale no larger than 1.
        if (xy > 1)
        {
            xy = 1;
        }
		// Scales this whole component on both axes equally, not just the image.
		winner.gameObject.transform.localScale = new Vector3(xy, xy, 1);
		winner.image.gameObject.SetActive(true);
		winner.text.gameObject.SetActive(true);
	}

}

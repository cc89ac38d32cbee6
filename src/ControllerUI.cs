/*
 * Shows the two centre cards and a multiplier, and flips the cards open on the round timer. Show
 * stores the round bounds and a per-card bias from the payload. Update passes these with the
 * client timer to two single-command animators, whose callback sets each card's horizontal scale
 * and whether the multiplier shows.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControllerUI : MonoBehaviour
{
	public CardUI[] cards { get; private set; }

	public Text multiplier_Text;

	NineKVisController _control;
	InLineAnim<CardUI> anim0;
	InLineAnim<CardUI> anim1;

	float _animating_bias0;
	float _animating_bias1;
    int _animating_startround;
    int _animating_finishround;
    int _animating_roundindex;

	void Awake()
	{
		// Includes inactive children. Awake indexes cards[0] and cards[1], so at least two CardUI
		// children are required.
		cards = GetComponentsInChildren<CardUI>(true);
		for (int i = 0; i < cards.Length; i++)
		{
			cards[i].index = i;
		}
		_control = GetComponentInParent<NineKVisController>();

		// Both cards get the same bounds: start 0.3-0.2=0.1, end 0.6-0.2+0.1=0.5.
		float start = 0;
		float offset = 0.3f;
		float off0 = 0.2f;
		float off1 = 0.1f;
		anim0 = new InLineAnim<CardUI>();
        anim0.AddCommand(cards[0],start + (offset * 1) - off0,start + (offset * 2) - off0 + off1, RevealAnimation);
		anim1 = new InLineAnim<CardUI>();
        anim1.AddCommand(cards[1], start + (offset * 1) - off0, start + (offset * 2) - off0 + off1, RevealAnimation);

		Hide();
	}

	void Update()
	{
        anim0.Process(_animating_startround, _animating_finishround, _control.GambitClient.Timer, _animating_bias0 + 0.2f);
		anim1.Process(_animating_startround, _animating_finishround, _control.GambitClient.Timer, _animating_bias1 + 0.2f);
	}

	public void Show(NineKPayload payload)
	{
		// Reads c[0] and c[1], so cont.c must hold at least two cards.
		if (payload.gs.cont != null && payload.gs.cont.c != null && payload.gs.CompetitorsCount >= 2)
		{
			cards[0].Show(payload.gs.cont.c[0]);
			cards[1].Show(payload.gs.cont.c[1]);
			multiplier_Text.gameObject.SetActive(true);
			multiplier_Text.text = "X" + payload.gs.cont.m;

			int compfirst = 0;
			int compexists = payload.gs.NonFoldCompetitorsCount;
			// compfirst is 0, so card 0's bias is 0. Card 1's bias is the non-folded count times
			// 0.1, for example 0.3 with three. Update adds 0.2 to each.
			_animating_bias0 = (compfirst * 0.1f);
			_animating_bias1 = ((compfirst + compexists) * 0.1f);

			_animating_roundindex = payload.ri;
			anim0.Enabled = true;
			anim1.Enabled = true;
            _animating_startround = payload.srt;
            _animating_finishround = payload.frt;
		}
		else
		{
			Hide();
		}
	}


	public void Hide()
	{
		anim0.Enabled = false;
		anim1.Enabled = false;
        _animating_startround = 0;
        _animating_finishround = 0;
        _animating_roundindex = 0;
		multiplier_Text.gameObject.SetActive(false);
		for (int i = 0; i < cards.Length; i++)
		{
			cards[i].Hide();
		}
	}

	void RevealAnimation(CardUI card, float stateTimeLapsed, float stateTimeLapsedPercent)
	{
		// In round index 1 the cards show fully open with no flip.
		if (_animating_roundindex == 1)
		{
			card.transform.localScale = Vector3.one;
			multiplier_Text.gameObject.SetActive(true);
			return;
		}
		if (stateTimeLapsedPercent < 0)
		{
			card.gameObject.transform.localScale = new Vector3(0, 1, 1);
            multiplier_Text.gameObject.SetActive(false);
			return;
		}
		if (stateTimeLapsedPercent >= 1)
		{
			card.transform.localScale = Vector3.one;
            multiplier_Text.gameObject.SetActive(true);
			return;
		}
		// Between 0 and 1 the card widens with SmoothStep. The multiplier stays hidden because the
		// check below is false in this range.
		float xy = Mathf.SmoothStep(0, 1, stateTimeLapsedPercent);
		card.gameObject.transform.localScale = new Vector3(xy, 1, 1);
		multiplier_Text.gameObject.SetActive((stateTimeLapsedPercent >= 1f));
	}

}

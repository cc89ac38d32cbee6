/*
 * Shows the summary pots from the game state and times their appearance and removal against the
 * round timer. Show fills a pool of PotUI clones that only grows. Two animator commands toggle the
 * shared content root each frame from Update, and each payload decides which of them is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using static API999K;

public class PotsUI : MonoBehaviour {

	public PotUI pot_template;
	public GameObject pots_content_root;

	private List<PotUI> pots_ui = new List<PotUI>();

	NineKVisController _control;

	InLineAnim<PotsUI> animator;
	InLineAnim<PotsUI>.Command hidepot_anim;
	InLineAnim<PotsUI>.Command showpot_anim;

	int _animating_startround;
    int _animating_finishround;

	void Awake()
	{
		pot_template.gameObject.SetActive(false);
		_control = GetComponentInParent<NineKVisController>();

		animator = new InLineAnim<PotsUI>();
		// Hide bounds are 1.5 to 2.5 and show bounds are 0 to 0.5; both stay off until Show
		// enables them.
		hidepot_anim = animator.AddCommand(this,1.5f,2.5f,HidePotAnimation);
		hidepot_anim.Enabled = false;
		showpot_anim = animator.AddCommand(this,0,0.5f,ShowPotAnimation);
		showpot_anim.Enabled = false;

		Hide();
	}

	void Update()
	{
		animator.Process(_animating_startround, _animating_finishround, _control.GambitClient.Timer, 0f);
	}

	public void Show(NineKPayload payload)
	{
		if (payload.gs.smp == null || payload.gs.smp.Length == 0)
		{
			Hide();
			return;
		}
		pots_content_root.SetActive(true);

		// The pool only grows; entries beyond the current smp length are hidden below.
		for (int i = pots_ui.Count; i < payload.gs.smp.Length; i++)
		{
			PotUI potUI = Instantiate(pot_template, pots_content_root.transform);
			pots_ui.Add(potUI);
		}

		for (int i = 0; i < payload.gs.smp.Length; i++)
		{
			NineKPayload.NineKGameState.SummaryPot pot = payload.gs.smp[i];
			// Pots with a value of zero or less are hidden but keep their place in the pool.
			if (pot.val > 0)
			{
				pots_ui[i].Show(pot);
			}
			else
			{
				pots_ui[i].Hide();
			}
		}
		for (int i = payload.gs.smp.Length; i < pots_ui.Count; i++)
			pots_ui[i].Hide();
		_animating_startround = payload.srt;
        _animating_finishround = payload.frt;
		// Removal runs only once the game state has a winner; the appear step runs only in round
		// index 0.
		hidepot_anim.Enabled = payload.gs.HasWinner;
		showpot_anim.Enabled = (payload.ri == 0);
	}

	public void Hide()
	{
		pots_content_root.SetActive(false);
	}

	static void HidePotAnimation(PotsUI pots, float stateTimeLapsed, float stateTimeLapsedPercent)
	{
		pots.pots_content_root.SetActive(stateTimeLapsedPercent < 0); // if out of time, disappear 
	}

	static void ShowPotAnimation(PotsUI pots, float stateTimeLapsed, float stateTimeLapsedPercent)
	{
		pots.pots_content_root.SetActive(stateTimeLapsedPercent >= 1); // if in time, appear 
	}

}

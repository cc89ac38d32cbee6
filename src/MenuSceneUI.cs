/*
 * Root of the menu UI. At Awake it shows the app version and collects every ISubUI and IDialog
 * below it, inactive ones included. Invalidate refreshes all sub UIs and HideAllOverlay closes all
 * dialogs, which Init does before moving to the start tab.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MenuSceneUI : MonoBehaviour
{
	// use text for version
	public Text appVersion_Text;

	// Keep subui object references in list for global hooks
	public interface ISubUI
	{
		void Invalidate();
	}
	public interface IDialog
	{
		
	}

	private List<ISubUI> subuis;
	private List<IDialog> dialogs;


	public MenuSceneUI_TabLayout tabLayout;

	void Awake()
	{

		// version
		this.appVersion_Text.text = "V " + App.VERSION;

		// inits all sub ui here
		subuis = new List<ISubUI> ();
		dialogs = new List<IDialog> ();

		this.GetComponentsInChildren<ISubUI>(true, subuis);
		this.GetComponentsInChildren<IDialog>(true, dialogs);
	}

	public void Init(MenuScene.Tab defaultTab)
	{
		HideAllOverlay ();
		this.tabLayout.MoveTo (defaultTab, true);
	}

	public void Invalidate()
	{
		foreach (var subui in subuis) {
			subui.Invalidate ();
		}
	}

	public void HideAllOverlay() {
		foreach (var dialog in dialogs) {
			((MonoBehaviour)dialog).gameObject.SetActive(false);
		}
	}


}

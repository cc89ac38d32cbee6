/*
 * AppDialog is a one- or two-button dialog instantiated from the "AppDialog" resource prefab and
 * kept across scene loads. The factories pair button labels with Result values and pass them to
 * Create. Init fills in the caption and button texts and hides the second button when there is
 * only one result. Close(int) maps a button index to its Result, runs the callback with
 * DialogResult set, and then destroys the dialog. ForceCloseAll destroys every open dialog
 * immediately without running any callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class AppDialog : MonoBehaviour
{
	public enum Result { None, Closed, Ok, Cancel }
	public delegate void AppDialogCallback(AppDialog dialog);

	public UnityEngine.UI.Text caption_Text;
	public UnityEngine.UI.Button button0;
	public UnityEngine.UI.Text button0_Text;
	public UnityEngine.UI.Button button1;
	public UnityEngine.UI.Text button1_Text;

	private AppDialogCallback callback;
	private Result[] buttons;
	public Result DialogResult { get; private set; }

	public static AppDialog Ok(string caption, AppDialogCallback callback = null, params string[] labels)
	{
		// Null or empty labels fall back to one localized "Ok".
		labels = labels == null || labels.Length == 0 ?
			new string[]
			{
				LocalizationService.Get("global_ok", "Ok")
			} : labels;

		return Create(
			caption, 
			callback, 
			labels,
			Result.Ok);
	}

	public static AppDialog OkCancel(string caption, 
		AppDialogCallback callback = null,
		params string[] labels)
	{
		// Custom labels need not match the two results; with only one label given, Init shows the
		// second button as the text of Result.Cancel.
		labels = labels == null || labels.Length == 0 ?
			new string[]
			{
				LocalizationService.Get("global_ok", "Ok"),
				LocalizationService.Get("global_cancel", "Cancel")
			} : labels;

		return Create(
			caption, 
			callback, 
			labels,
			Result.Ok,
			Result.Cancel);
	}

	public static AppDialog OneButton(string caption, 
		string button1Label,
		Result button1, 
		AppDialogCallback callback)
	{
		return Create(caption, callback, 
			new string[] { button1Label }, button1);
	}

	public static AppDialog TwoButtons(string caption, 
		string button1Label, 
		Result button1, 
		string button2Label, 
		Result button2,
		AppDialogCallback callback)
	{
		return Create(caption, callback, 
			new string[] { button1Label, button2Label }, 
			button1, button2);
	}

	/// <summary>
	/// The order of buttons fixes the index that Close(int) receives: button0 maps to buttons[0]
	/// and button1 to buttons[1].
	/// </summary>
	private static AppDialog Create(string caption, AppDialogCallback callback, string[] labels, params Result[] buttons)
	{
		AppDialog prefab = Resources.Load<AppDialog>("AppDialog");
		AppDialog dialog = GameObject.Instantiate<AppDialog>(prefab);
		DontDestroyOnLoad(dialog);
		dialog.Init(caption, callback, buttons, labels);
		return dialog;
	}

	public static void ForceCloseAll()
	{
		AppDialog[] dialogs = FindObjectsOfType<AppDialog>();
		foreach (AppDialog dialog in dialogs)
		{
			DestroyImmediate(dialog.gameObject);
		}
	}

	private void Init(string caption, AppDialogCallback callback, Result[] buttons, string[] labels)
	{
		this.callback = callback;
		this.buttons = buttons;

		caption_Text.text = caption;

		// assign button label if given or name if null
		button0_Text.text = labels != null && labels.Length > 0 ? labels[0] : buttons[0].ToString();

		// A single result hides button1; labels past the second are ignored.
		if(buttons.Length == 1)
		{
			button1.gameObject.SetActive(false);
		}
		else
		{
			button1_Text.text = labels != null && labels.Length > 1 ? labels[1] : buttons[1].ToString();
		}
	}


	/// <summary>
	/// OnDestroy sets this during DestroyImmediate, for example when a callback calls
	/// ForceCloseAll, so Close does not then call Destroy on a dialog that is already gone.
	/// </summary>
	private bool destroyed = false;
	void OnDestroy()
	{
		destroyed = true;
	}

	public void Close()
	{
		Callback(Result.Closed);

		if(!destroyed)
		{
			Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// buttonIndex must be within buttons; with one result, index 1 throws.
	/// </summary>
	public void Close(int buttonIndex)
	{
		Callback(buttons[buttonIndex]);

		if(!destroyed)
		{
			Destroy(this.gameObject);
		}
	}

	private void Callback(Result result)
	{
		if(callback != null)
		{
			// DialogResult is set only when a callback exists; otherwise it stays None.
			DialogResult = result;
			callback(this);
		}
	}
}

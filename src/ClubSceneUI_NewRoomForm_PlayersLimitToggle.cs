/*
 * Toggle whose child Text shows the PlayersLimit number; Awake finds the label and resets the
 * value to 0, and the setter updates the label only once it is found.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_NewRoomForm_PlayersLimitToggle : Toggle
{
	private Text _label;
	private int _playersLimit;
	public int PlayersLimit {
		get
		{
			return _playersLimit;
		}
		set
		{
			_playersLimit = value;
			if (_label != null)
			{
				_label.text = _playersLimit.ToString();
			}
		}
	}
	protected override void Awake()
	{
		base.Awake();
		_label = GetComponentInChildren<Text>();
		PlayersLimit = 0;
	}
}

/*
 * Toggle whose child Text shows ActionTime in seconds, so 20 shows "20s"; Awake finds the label
 * and resets the value to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_NewRoomForm_ActionTimeToggle : Toggle
{
	private Text _label;
	private float _actionTime;
	public float ActionTime {
		get
		{
			return _actionTime;
		}
		set
		{
			_actionTime = value;
			if (_label != null)
			{
				_label.text = _actionTime + "s";
			}
		}
	}
	protected override void Awake()
	{
		base.Awake();
		_label = GetComponentInChildren<Text>();
		ActionTime = 0;
	}
}

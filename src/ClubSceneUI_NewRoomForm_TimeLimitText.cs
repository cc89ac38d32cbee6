/*
 * Text label that shows TimeLimit in hours, so 0.5 shows "0.5 h"; Awake takes the Text on the same
 * object and resets the value to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClubSceneUI_NewRoomForm_TimeLimitText : MonoBehaviour
{
	private Text _text;
	private float _timeLimit;
	public float TimeLimit {
		get
		{
			return _timeLimit;
		}
		set
		{
			_timeLimit = value;
			if (_text != null)
			{
				_text.text = _timeLimit + " h";
			}
		}
	}


	private void Awake()
	{
		_text = GetComponent<Text>();
		TimeLimit = 0;
	}
}

/*
 * One action row: Init labels the button and sets up the optional parameter field from the
 * action's first parameter. OnButtonClicked passes the action and its value back to the callback
 * once and then disarms the row.
 */
using UnityEngine;
using UnityEngine.UI;

public class DevGameSim_DevAction : MonoBehaviour
{
  /// <summary>
  /// param1 arrives either as the field's raw string or, for "integer" parameters, as a boxed int.
  /// </summary>
  public delegate void TakeActionDelegate(DevGameSim.ServerPayload_Action devAction, object param1);

  public Button Button;
  public Text ButtonLabel;

  public InputField Param1;
  public Text Param1Placeholder;

  DevGameSim.ServerPayload_Action _devAction;
  TakeActionDelegate _takeAction;

  public void OnButtonClicked()
  {
    if (_takeAction != null)
    {
      // Raw text is sent unless the parameter is declared "integer".
      object param1Value = Param1.text;
      if (_devAction.parameters != null && _devAction.parameters.Length >= 1 && 
          _devAction.parameters[0].type == "integer")
      {
        int parseResult = -1;
        if (!int.TryParse(Param1.text, out parseResult))
        {
          // When the text doesn't parse, the callback stays set, so the user can correct the field
          // and click again.
          return;
        }
        param1Value = parseResult;
      }
      _takeAction(_devAction, param1Value);
      // Cleared after the call, so each row fires its callback at most once.
      _takeAction = null;
    }
  }

  public void Init(DevGameSim.ServerPayload_Action devAction, TakeActionDelegate takeAction)
  {
    _devAction = devAction;
    _takeAction = takeAction;
    ButtonLabel.text = devAction.name;
    if (_devAction.parameters == null || _devAction.parameters.Length == 0)
    {
      // Rows for actions with no parameters hide the input field.
      Param1.gameObject.SetActive(false);
    }
    if (_devAction.parameters != null && _devAction.parameters.Length >= 1)
    {
      Param1Placeholder.text = _devAction.parameters[0].name;
      if (_devAction.parameters[0].type == "integer")
      {
        Param1.contentType = InputField.ContentType.IntegerNumber;
      }
    }
  }
}

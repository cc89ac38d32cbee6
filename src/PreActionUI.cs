/*
 * Shows one pre-action option as a localized label with a radio indicator. Click sends the choice
 * to the controller's GambitClient, and the OnSet and OnReset handlers mirror the client's value,
 * so setting one value switches off each option holding a different PreAction. Awake needs a
 * NineKVisController in a parent.
 */
using UnityEngine;
using UnityEngine.UI;

public class PreActionUI : MonoBehaviour
{
    public PreActionsUI preActions;
    public Text text;
    public Image radioOn;

    private NineKVisController _controller;

    public bool IsOn { get; private set; }

    /// <summary>
    /// Ready only when the radio is on and the option holds an action other than None.
    /// </summary>
    public bool IsReady { get { return IsOn && PreAction != GambitPreAction.PreAction.None; } }

    public GambitPreAction.PreAction PreAction { get; private set; }

    void Awake()
    {
        TurnRadioOff();
        _controller = GetComponentInParent<NineKVisController>();
        // Restores the selected look when this option's PreAction matches the client's
        // SavedPreAction.
        if (PreAction == _controller.GambitClient.PreAction.SavedPreAction)
            TurnRadioOn();
        _controller.GambitClient.PreAction.OnSet += GambitClient_PreAction_OnSet;
        _controller.GambitClient.PreAction.OnReset += GambitClient_PreAction_OnReset;
    }

    private void OnEnable()
    {
        preActions.PlayAppearAnimation();
    }

    private void OnDestroy()
    {
        // Detaches from the client's events so they no longer call into this destroyed component.
        _controller.GambitClient.PreAction.OnReset -= GambitClient_PreAction_OnReset;
        _controller.GambitClient.PreAction.OnSet -= GambitClient_PreAction_OnSet;
    }

    void GambitClient_PreAction_OnSet(GambitPreAction.PreAction obj)
    {
        if (obj == PreAction)
        {
            TurnRadioOn();
        }
        else
        {
            TurnRadioOff();
        }
    }

    void GambitClient_PreAction_OnReset(GambitPreAction obj)
    {
        TurnRadioOff();
    }

    public void Set(GambitPreAction.PreAction preAction, string localeId, params string[] variables)
    {
        // Passing None clears the option instead of storing it, so the label is emptied and the
        // radio switched off.
        if (preAction == GambitPreAction.PreAction.None)
        {
            UnSet();
            return;
        }
        text.text = LocalizationService.Get(localeId, preAction.ToString(), variables);
        PreAction = preAction;
    }

    public void UnSet()
    {
        text.text = null;
        PreAction = GambitPreAction.PreAction.None;
        TurnRadioOff();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        TurnRadioOff();
        gameObject.SetActive(false);
    }

    void TurnRadioOn()
    {
        IsOn = true;
        radioOn.gameObject.SetActive(true);
    }

    void TurnRadioOff()
    {
        IsOn = false;
        radioOn.gameObject.SetActive(false);
    }

    public void Click()
    {
        // An empty option ignores clicks and sends nothing to the client.
        if (PreAction == GambitPreAction.PreAction.None)
            return;

        // Toggles: turning off resets the client's pre-action, and turning on sets it to this
        // option's value.
        if (IsOn)
        {
            TurnRadioOff();
            _controller.GambitClient.PreAction.Reset();
        }
        else
        {
            TurnRadioOn();
            _controller.GambitClient.PreAction.Set(PreAction);
        }
    }
}

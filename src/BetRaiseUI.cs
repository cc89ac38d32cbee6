/*
 * Lets the player pick a bet or raise amount on a slider bounded by the action's "amount" and
 * "amount_max" hints. Show sets the range before the step buttons or Action are used.
 */
using static GambitPayload;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BetRaiseUI : MonoBehaviour {
    public Text valueText;
    public Slider slider;
    public Image slider_background;
    public Image slider_fill;
    public TurnActionsUI turnActions;
    public GameObject tuners;

    public void SliderValueChanged(float value) {
        valueText.text = value.ToString();
    }

    public void Action(ServerPayload_Action action) {
        // The float slider value is cast to int, dropping any fraction, and sent under the
        // "amount" key.
        turnActions.Emit(action, (int)slider.value, "amount");
    }
    
    public void Show(ServerPayload_Action action) {
        int min, max;
        bool found_min = action.FindHintInt("amount", out min);
        bool found_max = action.FindHintInt("amount_max", out max);
        // Without both bounds no range can be built, so the panel hides instead.
        if (!found_min || !found_max) {
            Debug.LogWarning("can't find min max hint");
            Hide();
            return;
        }

        gameObject.SetActive(true);
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = min;
        valueText.text = slider.value.ToString();
        // With a fixed amount, e.g. min = max = 50, the step buttons have nothing to adjust.
        tuners.SetActive(!(min == max));
        SetupSlider(min >= max);
    }

    void SetupSlider(bool invert) {
        slider.direction = invert ? Slider.Direction.TopToBottom : Slider.Direction.BottomToTop;
        // A background in the fill colour makes a fixed-amount slider look completely filled.
        slider_background.color = invert ? slider_fill.color : Color.white;
    }
    public void Hide() {
        gameObject.SetActive(false);
    }

    public void Close_Click() {
        Hide();
    }

    public void TuneUp_Click() {
        // Unity's Slider clamps assigned values to its range, so stepping past either bound
        // changes nothing.
        slider.value++;
    }

    public void TuneDown_Click() {
        slider.value--;
    }
}

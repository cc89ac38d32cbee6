using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A range slider with two handles. lowValue and highValue stay within minValue..maxValue with
/// low never above high, are rounded when wholeNumbers is set, and every change of either raises
/// LowHighChanged(low, high). The handles (or anything else) move them through the two setters.
/// </summary>
public class LowHighSlider : MonoBehaviour
{
    [Serializable]
    public class LowHighEvent : UnityEvent<float, float> { }

    public float minValue;
    public float maxValue = 1;
    public bool wholeNumbers;
    public LowHighEvent LowHighChanged = new LowHighEvent();

    float low;
    float high;

    public float lowValue
    {
        get { return low; }
        set { var v = Clamp(value); Set(v < high ? v : high, high); }
    }

    public float highValue
    {
        get { return high; }
        set { var v = Clamp(value); Set(low, v > low ? v : low); }
    }

    float Clamp(float value)
    {
        value = Mathf.Clamp(value, minValue, maxValue);
        return wholeNumbers ? Mathf.RoundToInt(value) : value;
    }

    void Set(float newLow, float newHigh)
    {
        if (newLow == low && newHigh == high) return;
        low = newLow;
        high = newHigh;
        LowHighChanged.Invoke(low, high);
    }
}

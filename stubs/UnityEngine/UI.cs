// Stand-ins for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems): plain
// holders of the members the scripts use; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent<T0>
    {
        event UnityAction<T0> listeners;
        public void AddListener(UnityAction<T0> call) { listeners += call; }
        public void Invoke(T0 arg0) { listeners?.Invoke(arg0); }
    }

    public class UnityEvent<T0, T1>
    {
        event UnityAction<T0, T1> listeners;
        public void AddListener(UnityAction<T0, T1> call) { listeners += call; }
        public void Invoke(T0 arg0, T1 arg1) { listeners?.Invoke(arg0, arg1); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
    }

    public class PointerEventData { }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public enum HorizontalWrapMode { Wrap, Overflow }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = "";
        public HorizontalWrapMode horizontalOverflow { get; set; }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        /// <summary>
        /// fillAmount is stored as given here, whereas Unity clamps it to 0 to 1.
        /// </summary>
        public float fillAmount { get; set; } = 1f;
        public bool preserveAspect { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable { }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, IntegerNumber }
        public string text { get; set; } = "";
        public ContentType contentType { get; set; }
        /// <summary>
        /// Empty in this stub; in Unity it focuses the field for typing.
        /// </summary>
        public void ActivateInputField() { }
    }

    public class Toggle : Selectable
    {
        bool _isOn;

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                if (value && group != null) foreach (var other in group.Toggles().Where(t => t != this)) other.isOn = false;
            }
        }
        public ToggleGroup group { get; set; }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal List<Toggle> Toggles() { return FindObjectsOfType<Toggle>().Where(t => t.group == this).ToList(); }
        public bool AnyTogglesOn() { return Toggles().Any(t => t.isOn); }
        public IEnumerable<Toggle> ActiveToggles() { return Toggles().Where(t => t.isOn).ToList(); }
        public void SetAllTogglesOff() { foreach (var t in Toggles()) t.isOn = false; }
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class SliderEvent : UnityEvent<float> { }

        float _value;
        /// <summary>
        /// Changing minValue or maxValue here leaves value untouched, whereas Unity's Slider
        /// re-clamps the current value when either bound changes and may fire onValueChanged.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public Direction direction { get; set; }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float value
        {
            get { return _value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = (float)Math.Round(v);
                if (v == _value) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public List<OptionData> options { get; set; } = new List<OptionData>();
        /// <summary>
        /// value is a plain property here, whereas Unity's Dropdown clamps it to the option indices
        /// and fires onValueChanged when it changes.
        /// </summary>
        public int value { get; set; }
        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); }
        public void ClearOptions() { options.Clear(); value = 0; }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}

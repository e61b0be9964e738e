// Engine stand-in: UnityEngine.Events, UnityEngine.EventSystems, UnityEngine.UI and TMPro, with the events the
// engine raises on input.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();
        public void RemoveAllListeners() => listeners.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler { void OnDrop(PointerEventData eventData); }

    public class PointerEventData
    {
        internal PointerEventData() { }
        public Vector2 position { get; set; }
        public GameObject pointerDrag { get; set; }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }

    public class Image : Graphic
    {
        public enum Type { Simple }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        /// <summary>
        /// Here this is the Image on the same object, whereas Unity returns the selectable's target
        /// graphic as an Image, which can sit on another object or be null.
        /// </summary>
        public Image image => GetComponent<Image>();

        /// <summary>Keyboard focus is not modelled.</summary>
        public void Select() { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>
        /// The event data is not read, so a click with any pointer button counts; Unity's Button
        /// reacts only to the left button.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool isOnField;
        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public bool isOn
        {
            get => isOnField;
            set
            {
                if (isOnField != value)
                {
                    isOnField = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
            {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }

        float valueField;
        public SliderEvent onValueChanged { get; } = new SliderEvent();
        /// <summary>
        /// Setting minValue or maxValue here leaves the current value unclamped and raises no
        /// event, whereas in Unity changing either limit clamps the value again and can raise
        /// onValueChanged.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        public float value
        {
            get => valueField;
            set
            {
                value = Mathf.Clamp(value, minValue, maxValue);
                if (valueField != value)
                {
                    valueField = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }

        string textField = "";
        public SubmitEvent onEndEdit { get; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();

        public string text
        {
            get => textField;
            set
            {
                value ??= "";
                if (textField != value)
                {
                    textField = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        /// <summary>Keyboard focus is not modelled.</summary>
        public void ActivateInputField() { }

        /// <summary>Player: the user types text and leaves the field.</summary>
        internal void Type(string input)
        {
            text = input;
            onEndEdit.Invoke(textField);
        }
    }

    public class Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }

        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        int valueField;
        public DropdownEvent onValueChanged { get; } = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();

        public int value
        {
            get => valueField;
            set
            {
                value = options.Count == 0 ? 0 : Math.Clamp(value, 0, options.Count - 1);
                if (valueField != value)
                {
                    valueField = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void ClearOptions()
        {
            options.Clear();
            valueField = 0;
        }

        public void AddOptions(List<string> texts) => texts.ForEach(t => options.Add(new OptionData(t)));

        /// <summary>The caption is the selected option's text, which the player's screen shows.</summary>
        public void RefreshShownValue() { }
    }

    public class ScrollRect : MonoBehaviour
    {
        public Vector2 normalizedPosition { get; set; }
    }

    public class Outline : MonoBehaviour { }
}

namespace UnityEngine
{
    /// <summary>
    /// Unity's TextAnchor has nine values; only these two are kept here, with Unity's numbers.
    /// </summary>
    public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4 }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
    }
}

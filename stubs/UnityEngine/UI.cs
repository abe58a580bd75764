// Stand-in for UnityEngine.UI (Text, Image, Button, Toggle, Slider, ScrollRect), UnityEngine.Events
// and UnityEngine.SceneManagement: components that hold what they show; the host taps a Button by
// invoking onClick and flips a Toggle through isOn.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction a in listeners.ToArray()) a(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0); }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Graphic : MonoBehaviour { public Color color = Color.white; }
    public class Text : Graphic { public string text = ""; }
    public class Image : Graphic { public Sprite sprite; }
    public class Selectable : MonoBehaviour { public bool interactable = true; }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_isOn;

        /// <summary>onValueChanged fires only when the value changes.</summary>
        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                if (m_isOn == value)
                    return;
                m_isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>
    /// A plain field in this stub; Unity's Slider.value is clamped to minValue..maxValue and raises
    /// onValueChanged when it changes.
    /// </summary>
    public class Slider : Selectable { public float value; }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        /// <summary>
        /// A plain field here that moves nothing, while setting it in Unity scrolls content.
        /// </summary>
        public float horizontalNormalizedPosition;
    }
}

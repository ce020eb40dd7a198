// Stand-in for Unity's UI package and events (no registry serves Unity): texts, sliders, scrollbars,
// buttons and images that hold their values; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
    }

    public class Slider : MonoBehaviour
    {
        /// <summary>
        /// A plain field here, unlike Unity's Slider, which clamps the value to its minimum and
        /// maximum and fires onValueChanged when it is set.
        /// </summary>
        public float value;
    }

    public class Scrollbar : MonoBehaviour
    {
        public class ScrollEvent : UnityEvent<float> { }

        private float scrollValue;
        public ScrollEvent onValueChanged = new ScrollEvent();

        /// <summary>Kept within 0 to 1; a change fires onValueChanged.</summary>
        public float value
        {
            get => scrollValue;
            set
            {
                float clamped = Mathf.Clamp(value, 0f, 1f);
                if (clamped == scrollValue) return;
                scrollValue = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

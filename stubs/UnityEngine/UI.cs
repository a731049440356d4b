// Stand-in for Unity's UI package (not Unity itself): the text, image and slider values that the
// scripts set and read; nothing is drawn.
using System;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
    }

    public class Image : Behaviour
    {
        public float fillAmount;
    }

    public class Slider : Behaviour
    {
        public class SliderEvent
        {
            Action<float> listeners;

            public void AddListener(Action<float> call) => listeners += call;
            public void RemoveListener(Action<float> call) => listeners -= call;
            internal void Invoke(float value) => listeners?.Invoke(value);
        }

        float m_Value;
        public SliderEvent onValueChanged { get; } = new SliderEvent();

        /// <summary>Kept within 0..1; a change calls the listeners, as dragging the handle does.</summary>
        public float value
        {
            get => m_Value;
            set
            {
                value = Mathf.Clamp01(value);
                if (m_Value == value) return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

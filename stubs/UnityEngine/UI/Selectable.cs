// Stand-in for UnityEngine.UI's selectables (Button, Toggle, Slider, Scrollbar): state and events, no visuals.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public ColorBlock colors { get; set; } = new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f)
        };

        public Graphic targetGraphic { get; set; }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool mIsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return mIsOn; }
            set
            {
                if (mIsOn != value)
                {
                    mIsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float mValue;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get { return mValue; }
            set
            {
                // The range is fixed to 0..1 here. Unity's Slider clamps to its minValue and
                // maxValue, which are 0 and 1 by default.
                float lValue = Mathf.Clamp01(value);
                if (mValue != lValue)
                {
                    mValue = lValue;
                    onValueChanged.Invoke(lValue);
                }
            }
        }
    }

    public class Scrollbar : Selectable
    {
    }
}

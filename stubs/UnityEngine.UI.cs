/*
 * Stand-in for Unity's UI package (UnityEngine.UI): the graphics, the slider and button that the
 * popup builds, and the canvas parts it adds. Nothing is drawn; the slider keeps its value the way
 * the real one does.
 */
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public Graphic targetGraphic { get; set; }
    }

    public class Slider : Selectable
    {
        public enum Direction
        {
            LeftToRight = 0,
        }

        private float _value;

        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        /// <summary>
        /// Changing minValue or maxValue here leaves the current value unclamped; Unity's Slider
        /// clamps the value again and notifies listeners when either bound changes.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public bool wholeNumbers { get; set; }
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        /// <summary>Clamped to minValue..maxValue; listeners hear a change.</summary>
        public float value
        {
            get => _value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private void Set(float input, bool notify)
        {
            float clamped = Mathf.Clamp(wholeNumbers ? Mathf.Round(input) : input, minValue, maxValue);
            if (clamped == _value)
            {
                return;
            }

            _value = clamped;
            if (notify)
            {
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ScaleWithScreenSize = 1,
        }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : MonoBehaviour
    {
    }
}

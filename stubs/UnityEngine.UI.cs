// Stand-in for the Unity engine's UI (namespace UnityEngine.UI): texts, images, buttons, toggles,
// sliders, input fields and the grid layout. They keep what the scripts set; there is no layout
// engine and nothing is drawn.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        private bool _isOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        /// <summary>A new value calls the listeners.</summary>
        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public class ToggleEvent : UnityEvent<bool> { }
    }

    public class Slider : Selectable
    {
        private float _value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get => _value;
            set
            {
                if (_value == value) return;
                _value = value;
                onValueChanged.Invoke(value);
            }
        }

        public class SliderEvent : UnityEvent<float> { }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Password }

        private string _text = "";

        public ContentType contentType;

        /// <summary>What the field shows: the text, or a star a letter for a password.</summary>
        public string shownText { get; private set; } = "";

        public string text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                ForceLabelUpdate();
            }
        }

        public void ForceLabelUpdate()
        {
            shownText = contentType == ContentType.Password ? new string('*', _text.Length) : _text;
        }
    }

    public class GridLayoutGroup : MonoBehaviour
    {
        public RectOffset padding = new RectOffset();
        public Vector2 spacing;
        public Vector2 cellSize = new Vector2(100f, 100f);
        public int constraintCount;

        public virtual void SetLayoutVertical() { }
    }

    public static class LayoutRebuilder
    {
        /// <summary>No layout engine here: positions stay as the scripts set them.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

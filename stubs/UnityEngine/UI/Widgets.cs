// Stand-in for Unity UI (UnityEngine.UI Text, Selectable, Button, Toggle, Canvas, CanvasGroup): widgets as plain data.
// A tap is Button.onClick.Invoke() or a flip of Toggle.isOn, done by the host (Player) for an active, interactable one.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
        public int fontSize { get; set; } = 14;
        public Font font { get; set; }
        public float preferredHeight { get { return fontSize * 1.2f * (text.Split('\n').Length); } }
        public float preferredWidth { get { return fontSize * text.Length; } }
    }

    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_isOn;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>Setting a new value tells the listeners, as a tap does.</summary>
        public bool isOn
        {
            get { return m_isOn; }
            set { if (m_isOn == value) { return; } m_isOn = value; onValueChanged.Invoke(value); }
        }
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasScaler : Behaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(640f, 1136f);
    }

}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    public class Font : Object { }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float shadowStrength { get; set; } = 1f;
    }
}

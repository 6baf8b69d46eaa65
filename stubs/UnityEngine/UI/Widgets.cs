// Stand-in for Unity UI (UnityEngine.UI Text, Selectable, Button, Toggle, ToggleGroup, Canvas, CanvasGroup): widgets as plain data.
// A tap is Button.onClick.Invoke() or a flip of Toggle.isOn, done by the host (Player) for an active, interactable one.
using System.Collections.Generic;
using System.Linq;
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
        ToggleGroup m_group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>The group in which one toggle is on.</summary>
        public ToggleGroup group
        {
            get { return m_group; }
            set { if (m_group != null) { m_group.m_toggles.Remove(this); } m_group = value; if (value != null) { value.m_toggles.Add(this); } }
        }

        /// <summary>Setting a new value tells the listeners, as a tap does; turning one of a group on turns the others off,
        /// and the one that is on stays on.</summary>
        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                if (m_isOn == value || (!value && m_group != null && !m_group.allowSwitchOff)) { return; }
                m_isOn = value;
                if (value && m_group != null)
                {
                    foreach (var other in m_group.m_toggles.Where(t => t != this && t.m_isOn).ToList()) { other.m_isOn = false; other.onValueChanged.Invoke(false); }
                }
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ToggleGroup : Behaviour
    {
        internal List<Toggle> m_toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }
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

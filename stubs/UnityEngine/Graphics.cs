// Stand-in for the Unity engine's render-side objects (Material, Camera, Sprite): they keep their state;
// nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();

        public Material() { }

        public Material(Material source)
        {
            if (source != null) { foreach (var p in source.m_colors) { m_colors[p.Key] = p.Value; } }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Color GetColor(string name)
        {
            Color c;
            return m_colors.TryGetValue(name, out c) ? c : Color.white;
        }

        public void SetColor(string name, Color value) { m_colors[name] = value; }

        public bool HasProperty(string name) { return m_colors.ContainsKey(name); }
    }

    public class Camera : Behaviour
    {
        public static Camera main { get { return FindObjectOfType<Camera>(); } }
    }

    public class Sprite : Object { }
}

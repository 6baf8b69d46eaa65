// Stand-in for the Unity engine's render-side objects (Material, Camera, Screen, Sprite, Shader): they keep their state;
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
    }

    public class Camera : Behaviour
    {
        public static Camera main { get { return FindObjectOfType<Camera>(); } }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        /// <summary>Pixels on the screen (Screen.width x Screen.height); z is the distance from the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var halfHeight = orthographic ? orthographicSize : Mathf.Max(v.z, 1e-5f) * (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            var halfWidth = halfHeight * Screen.width / Screen.height;
            return new Vector3((v.x / halfWidth + 1f) / 2f * Screen.width, (v.y / halfHeight + 1f) / 2f * Screen.height, v.z);
        }

        /// <summary>The ray from the camera through a point on the screen.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            if (orthographic) { return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), transform.forward); }
            return new Ray(transform.position, ScreenToWorldPoint(new Vector3(position.x, position.y, 1f)) - transform.position);
        }

        /// <summary>The inverse of <see cref="WorldToScreenPoint"/>: z is the distance from the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var halfHeight = orthographic ? orthographicSize : Mathf.Max(position.z, 1e-5f) * (float)System.Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            var halfWidth = halfHeight * Screen.width / Screen.height;
            var local = new Vector3((position.x / Screen.width * 2f - 1f) * halfWidth, (position.y / Screen.height * 2f - 1f) * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }
    }

    /// <summary>The device's screen: a portrait phone.</summary>
    public static class Screen
    {
        public static int width { get { return 640; } }
        public static int height { get { return 1136; } }
    }

    public class Sprite : Object { }

    public static class Shader
    {
        /// <summary>No GPU: there is nothing to compile.</summary>
        public static void WarmupAllShaders() { }
    }
}

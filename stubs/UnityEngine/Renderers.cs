// Stand-in for the Unity engine's renderers and effects (MeshRenderer, MeshFilter, Mesh, MaterialPropertyBlock,
// ParticleSystem, RenderSettings): they keep their state; nothing is drawn. A particle system plays for its
// duration on the frame clock (Time.time).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public Material sharedMaterial { get; set; }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
    }

    public class MeshRenderer : Renderer { }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public void Clear() { m_values.Clear(); }

        public void AddColor(string name, Color value) { m_values[name] = value; }

        public void AddFloat(string name, float value) { m_values[name] = value; }
    }

    public class ParticleSystem : Component
    {
        float m_startTime = float.NegativeInfinity;

        public float duration = 1f;
        public bool loop;
        public Color startColor { get; set; } = Color.white;

        public bool isPlaying { get { return loop ? !float.IsNegativeInfinity(m_startTime) : Time.time < m_startTime + duration; } }

        public void Play() { m_startTime = Time.time; }

        public void Stop() { m_startTime = float.NegativeInfinity; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = Color.gray;
    }
}

// Stand-in for the Unity engine's input and picking (Input, KeyCode, LayerMask, Ray, RaycastHit, Physics,
// colliders). There is no device: the host scripts touches and keys through EngineHost (a touch is the mouse
// button 0, each step one frame), and Physics.Raycast tests a ray against the live BoxColliders (their centre and
// size in the object's space, scaled by it) with real maths.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27 }

    public static class Input
    {
        static readonly Queue<System.Action> s_steps = new Queue<System.Action>();
        static bool s_down;
        static bool s_held;
        static bool s_up;
        static Vector3 s_position;
        static KeyCode s_key;

        public static Vector3 mousePosition { get { return s_position; } }

        public static bool GetMouseButtonDown(int button) { return button == 0 && s_down; }

        public static bool GetMouseButton(int button) { return button == 0 && s_held; }

        public static bool GetMouseButtonUp(int button) { return button == 0 && s_up; }

        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && s_key == key; }

        /// <summary>The next frame's input (called by the engine at the start of a frame).</summary>
        internal static void Advance()
        {
            s_down = s_up = false;
            s_key = KeyCode.None;
            if (s_steps.Count > 0) { s_steps.Dequeue()(); }
        }

        internal static void Touch(Vector2 from, Vector2 to, int frames)
        {
            s_steps.Enqueue(() => { s_down = s_held = true; s_position = from; });
            for (int i = 1; i <= frames; ++i)
            {
                Vector2 p = Vector3.Lerp(from, to, (float)i / frames);
                s_steps.Enqueue(() => s_position = p);
            }
            s_steps.Enqueue(() => { s_held = false; s_up = true; s_position = to; });
        }

        internal static void Press(KeyCode key) { s_steps.Enqueue(() => s_key = key); }
    }

    public static class LayerMask
    {
        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName) { return System.Array.IndexOf(s_names, layerName); }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }

        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        /// <summary>The nearest live, enabled box collider the ray passes through.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            var best = float.PositiveInfinity;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>().Where(b => b.enabled))
            {
                // The ray in the box's own space, where the box is axis-aligned.
                var t = box.transform;
                var inverse = Quaternion.Inverse(t.rotation);
                var scale = t.lossyScale;
                var o = inverse * (ray.origin - t.position);
                var d = inverse * ray.direction;
                o = new Vector3(o.x / scale.x, o.y / scale.y, o.z / scale.z) - box.center;
                d = new Vector3(d.x / scale.x, d.y / scale.y, d.z / scale.z);
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                var half = box.size * 0.5f;
                var inside = true;
                for (int axis = 0; axis < 3 && inside; ++axis)
                {
                    float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z;
                    float da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                    float ha = axis == 0 ? half.x : axis == 1 ? half.y : half.z;
                    if (System.Math.Abs(da) < 1e-9f) { inside = System.Math.Abs(oa) <= ha; continue; }
                    var t1 = (-ha - oa) / da;
                    var t2 = (ha - oa) / da;
                    near = System.Math.Max(near, System.Math.Min(t1, t2));
                    far = System.Math.Min(far, System.Math.Max(t1, t2));
                }
                if (!inside || near > far || far < 0f) { continue; }
                var along = near >= 0f ? near : far;
                if (along < best)
                {
                    best = along;
                    hitInfo = new RaycastHit { collider = box, point = ray.GetPoint(along), distance = along };
                }
            }
            return hitInfo.collider != null;
        }
    }
}

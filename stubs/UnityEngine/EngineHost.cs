// Stand-in for the Unity engine's player loop. Not a Unity API: the one entry the host program (Player/)
// and the tests call to run frames. It keeps the scene's root objects, calls the MonoBehaviour messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit) by name,
// steps coroutines, Invoke calls and Animators, and destroys what was scheduled at the end of each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal class Invocation
        {
            public string methodName;
            public float due;
        }

        const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static readonly List<GameObject> s_roots = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> s_toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        static string s_dataPath;

        /// <summary>Called once a frame after LateUpdate, for the host's own GUI work (IMGUI).</summary>
        public static event Action GUIPass;

        /// <summary>The folder for PlayerPrefs, the cache and the stand-in servers' data.</summary>
        public static string DataPath
        {
            get
            {
                if (s_dataPath == null) { DataPath = Path.Combine(Path.GetTempPath(), "forest-data"); }
                return s_dataPath;
            }
            set
            {
                s_dataPath = Path.GetFullPath(value);
                Directory.CreateDirectory(s_dataPath);
            }
        }

        /// <summary>What the last OnGUI pass put on the screen: labels, "[button]" and "&lt;text field&gt;".</summary>
        public static IEnumerable<string> GUIShown { get { return GUI.Shown.ToArray(); } }

        /// <summary>A touch that slides from one screen point to another over the next frames (button 0 down, moves, up).</summary>
        public static void Touch(Vector2 from, Vector2 to, int frames = 3) { Input.Touch(from, to, frames); }

        /// <summary>A key pressed in the next frame free of scripted input (the device's back key is Escape).</summary>
        public static void PressKey(KeyCode key) { Input.Press(key); }

        /// <summary>The next GUI.Button with this caption answers true.</summary>
        public static void ClickGUI(string caption) { GUI.Clicked = caption; }

        /// <summary>The next GUI.TextField returns this text.</summary>
        public static void TypeGUI(string text) { GUI.Typed = text; }

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        internal static IEnumerable<GameObject> Roots { get { return s_roots.ToArray(); } }

        /// <summary>Empties the scene and resets the clock (a fresh player).</summary>
        public static void Reset()
        {
            foreach (var root in s_roots.ToArray()) { DestroyNow(root); }
            s_roots.Clear();
            s_toDestroy.Clear();
            Resources.Clear();
            QuitRequested = false;
            Time.Reset();
        }

        /// <summary>Runs one frame: Start, Update, coroutines, Invoke, LateUpdate, GUI, end of frame.</summary>
        public static void Frame()
        {
            Time.Advance();
            Input.Advance();
            var behaviours = StartNew();
            foreach (var b in behaviours) { if (Runs(b)) { Message(b, "Update"); } }
            foreach (var b in behaviours)
            {
                if (!Runs(b)) { continue; }
                foreach (var co in b.m_coroutines.ToArray())
                {
                    if (!(co.waitingFor is WaitForEndOfFrame)) { co.Step(); }
                }
                RunInvokes(b);
            }
            foreach (var animator in LiveComponents<Animator>()) { if (animator.enabled) { animator.Step(); } }
            UI.ScrollRect.Step(LiveComponents<UI.ScrollRect>(), LiveComponents<UI.HorizontalLayoutGroup>());
            // What Update created gets its Start, then LateUpdate, in the same frame.
            behaviours = StartNew();
            foreach (var b in behaviours) { if (Runs(b)) { Message(b, "LateUpdate"); } }
            GUI.Shown.Clear();
            foreach (var b in behaviours) { if (Runs(b)) { Message(b, "OnGUI"); } }
            if (GUIPass != null) { GUIPass(); }
            foreach (var b in behaviours)
            {
                foreach (var co in b.m_coroutines.ToArray())
                {
                    if (co.waitingFor is WaitForEndOfFrame && Runs(b)) { co.waitingFor = null; co.Step(); }
                }
                b.m_coroutines.RemoveAll(c => c.finished || c.stopped);
            }
            foreach (var pair in s_toDestroy.ToArray())
            {
                if (pair.Value <= Time.time)
                {
                    s_toDestroy.Remove(pair);
                    DestroyNow(pair.Key);
                }
            }
        }

        /// <summary>Runs frames until the condition holds or the frame count runs out; true if it held.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; ++i)
            {
                if (condition()) { return true; }
                Frame();
            }
            return condition();
        }

        static List<MonoBehaviour> StartNew()
        {
            var behaviours = LiveBehaviours();
            foreach (var b in behaviours)
            {
                if (!b.m_started && Runs(b))
                {
                    b.m_started = true;
                    Message(b, "Start");
                }
            }
            return behaviours;
        }

        static bool Runs(MonoBehaviour b)
        {
            return !b.m_destroyed && b.m_awoken && b.enabled && b.gameObject.activeInHierarchy;
        }

        static List<MonoBehaviour> LiveBehaviours() { return LiveComponents<MonoBehaviour>(); }

        static List<T> LiveComponents<T>()
        {
            var list = new List<T>();
            foreach (var root in s_roots.ToArray())
            {
                foreach (var go in root.SelfAndDescendants())
                {
                    if (go.activeInHierarchy) { list.AddRange(go.Components.OfType<T>()); }
                }
            }
            return list;
        }

        static void RunInvokes(MonoBehaviour b)
        {
            foreach (var inv in b.m_invokes.ToArray())
            {
                if (inv.due > Time.time) { continue; }
                b.m_invokes.Remove(inv);
                Message(b, inv.methodName);
            }
        }

        internal static void AddRoot(GameObject go)
        {
            if (!go.IsAsset && !s_roots.Contains(go)) { s_roots.Add(go); }
        }

        internal static void RemoveRoot(GameObject go) { s_roots.Remove(go); }

        /// <summary>Awake (and OnEnable) once the component is in the scene and active.</summary>
        internal static void Awaken(Component c)
        {
            var b = c as MonoBehaviour;
            if (b == null || b.m_awoken || !c.gameObject.IsLive || !c.gameObject.activeInHierarchy) { return; }
            b.m_awoken = true;
            Message(b, "Awake");
            if (b.enabled && !b.m_destroyed) { Message(b, "OnEnable"); }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (var node in go.SelfAndDescendants().ToArray())
            {
                if (!node.activeSelf) { continue; }
                if (active && node.activeInHierarchy) { foreach (var a in node.Components.OfType<Animator>()) { a.Rebind(); } }
                foreach (var b in node.Components.OfType<MonoBehaviour>().ToArray())
                {
                    if (active)
                    {
                        if (!node.activeInHierarchy) { continue; }
                        if (!b.m_awoken) { Awaken(b); }
                        else if (b.enabled) { Message(b, "OnEnable"); }
                    }
                    else if (b.m_awoken && b.enabled && IsActiveBelow(node, go))
                    {
                        Message(b, "OnDisable");
                        b.StopAllCoroutines();
                    }
                }
            }
        }

        static bool IsActiveBelow(GameObject node, GameObject top)
        {
            for (var t = node.transform; t != null && t.gameObject != top; t = t.parent)
            {
                if (!t.gameObject.activeSelf) { return false; }
            }
            return true;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_destroyed) { return; }
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (var node in go.SelfAndDescendants().ToArray())
                {
                    foreach (var c in node.Components.ToArray()) { DestroyComponent(c, node.activeInHierarchy); }
                }
                foreach (var node in go.SelfAndDescendants().ToArray()) { node.m_destroyed = true; }
                var parent = go.transform.parent;
                if (parent != null) { go.transform.SetParent(null, false); }
                s_roots.Remove(go);
                return;
            }
            var component = obj as Component;
            if (component != null)
            {
                DestroyComponent(component, component.gameObject.activeInHierarchy);
                component.gameObject.RemoveComponent(component);
                return;
            }
            obj.m_destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            var b = c as MonoBehaviour;
            if (b != null && b.m_awoken)
            {
                if (active && b.enabled) { Message(b, "OnDisable"); }
                Message(b, "OnDestroy");
                b.StopAllCoroutines();
                b.CancelInvoke();
            }
            c.m_destroyed = true;
        }

        /// <summary>Sends OnApplicationQuit to every live behaviour.</summary>
        internal static void Quit()
        {
            QuitRequested = true;
            foreach (var b in LiveBehaviours()) { Message(b, "OnApplicationQuit"); }
        }

        /// <summary>Sends OnApplicationPause(paused) to every live behaviour, as the device does when the app is put aside.</summary>
        public static void Pause(bool paused)
        {
            foreach (var b in LiveBehaviours()) { Message(b, "OnApplicationPause", paused); }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = type.AssemblyQualifiedName + ":" + name;
            MethodInfo m;
            if (s_methods.TryGetValue(key, out m)) { return m; }
            for (var t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(AllInstance | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length)
                    .FirstOrDefault();
            }
            s_methods[key] = m;
            return m;
        }

        /// <summary>Calls a message by name; an exception is logged, as Unity does. True if there was a receiver.</summary>
        internal static bool Message(Component c, string name, object arg = null)
        {
            var m = FindMethod(c.GetType(), name);
            if (m == null) { return false; }
            try
            {
                var ps = m.GetParameters();
                var result = m.Invoke(c, ps.Length == 0 ? null : new[] { arg });
                if (result is IEnumerator && c is MonoBehaviour) { ((MonoBehaviour)c).StartCoroutine((IEnumerator)result); }
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
            return true;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(AllInstance | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) { continue; }
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) { yield return f; }
                }
            }
        }

        /// <summary>Unity's serializer never leaves a serialized string, list, array or plain class null.</summary>
        internal static void InitSerializedFields(object target)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) { continue; }
                var ft = f.FieldType;
                if (ft == typeof(string)) { f.SetValue(target, string.Empty); }
                else if (ft.IsArray) { f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0)); }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) { f.SetValue(target, Activator.CreateInstance(ft)); }
                else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false)
                    && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    f.SetValue(target, Activator.CreateInstance(ft));
                }
            }
        }

        static readonly MethodInfo s_memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Component CloneComponent(Component c)
        {
            var copy = (Component)s_memberwiseClone.Invoke(c, null);
            var b = copy as MonoBehaviour;
            if (b != null)
            {
                typeof(MonoBehaviour).GetField("m_coroutines", AllInstance).SetValue(b, new List<Coroutine>());
                typeof(MonoBehaviour).GetField("m_invokes", AllInstance).SetValue(b, new List<Invocation>());
                b.m_awoken = false;
                b.m_started = false;
            }
            for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(AllInstance | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(copy);
                    if (value is Array) { f.SetValue(copy, ((Array)value).Clone()); }
                    else if (value != null && value.GetType().IsGenericType && (value is ICollection || value.GetType().GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>))))
                    {
                        f.SetValue(copy, Activator.CreateInstance(value.GetType(), value));
                    }
                }
            }
            return copy;
        }

        /// <summary>After a tree copy, references to objects of the source tree point at their copies; events are the copy's own.</summary>
        internal static void RemapReferences(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(AllInstance | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(c);
                    Object mapped;
                    if (value is Object && map.TryGetValue((Object)value, out mapped)) { f.SetValue(c, mapped); }
                    else if (value is Events.UnityEventBase) { f.SetValue(c, ((Events.UnityEventBase)value).Copy(map)); }
                    else if (value is IList && !(value is string))
                    {
                        var list = (IList)value;
                        for (int i = 0; i < list.Count; ++i)
                        {
                            if (list[i] is Object && map.TryGetValue((Object)list[i], out mapped)) { list[i] = mapped; }
                        }
                    }
                }
            }
        }
    }
}

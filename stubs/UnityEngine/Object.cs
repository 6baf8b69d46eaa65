// Stand-in for the Unity engine (UnityEngine.Object, Component, Behaviour, MonoBehaviour):
// the object model only, with Unity's "destroyed equals null" rule, deferred Destroy and Instantiate
// that clones a GameObject tree and remaps the references inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string m_name = string.Empty;
        internal bool m_destroyed;

        public virtual string name { get { return m_name; } set { m_name = value ?? string.Empty; } }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public override bool Equals(object other) { return this == (other as Object); }

        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.m_destroyed;
            bool bNull = ReferenceEquals(b, null) || b.m_destroyed;
            if (aNull || bNull) { return aNull && bNull; }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        /// <summary>Destroys at the end of the current frame (or at once with <see cref="DestroyImmediate"/>).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!obj) { return; }
            EngineHost.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (!obj) { return; }
            EngineHost.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var clone = Instantiate(original);
            var t = clone is GameObject ? ((GameObject)(Object)clone).transform : ((Component)(Object)clone).transform;
            t.SetParent(parent, worldPositionStays);
            return clone;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = Instantiate(original);
            var t = clone is GameObject ? ((GameObject)(Object)clone).transform : ((Component)(Object)clone).transform;
            t.position = position;
            t.rotation = rotation;
            return clone;
        }

        public static Object Instantiate(Object original)
        {
            if (!original) { throw new ArgumentException("The Object you want to instantiate is null."); }
            var go = original as GameObject;
            var component = original as Component;
            if (go == null && component == null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var source = go ?? component.gameObject;
            var clone = GameObject.CloneTree(source, null);
            clone.name = source.name + "(Clone)";
            clone.StartLife();
            if (component != null) { return clone.GetComponent(component.GetType()); }
            return clone;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (var root in EngineHost.Roots)
            {
                foreach (var go in root.SelfAndDescendants())
                {
                    if (!go.activeInHierarchy) { continue; }
                    if (type.IsAssignableFrom(typeof(GameObject))) { result.Add(go); continue; }
                    result.AddRange(go.Components.Where(c => type.IsInstanceOfType(c)));
                }
            }
            return result.ToArray();
        }
    }

    /// <summary>A data asset (.asset, read by ViewReader.ReadAsset).</summary>
    public class ScriptableObject : Object { }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }

        public Transform transform { get { return m_gameObject.transform; } }

        public override string name { get { return m_gameObject != null ? m_gameObject.name : base.name; } set { if (m_gameObject != null) { m_gameObject.name = value; } else { base.name = value; } } }

        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }

        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        public void GetComponentsInChildren<T>(List<T> results) { gameObject.GetComponentsInChildren(results); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessage(methodName, value, options); }

    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) { return; }
                m_enabled = value;
                if (m_gameObject != null && m_gameObject.IsLive && m_gameObject.activeInHierarchy && this is MonoBehaviour)
                {
                    EngineHost.Message(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_enabled && gameObject.activeInHierarchy; } }
    }

    /// <summary>Unity messages (Awake, OnEnable, Start, Update, ...) are found by name, like the engine does.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal List<Coroutine> m_coroutines = new List<Coroutine>();
        internal List<EngineHost.Invocation> m_invokes = new List<EngineHost.Invocation>();

        public bool useGUILayout { get; set; }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) { throw new ArgumentNullException("routine"); }
            var co = new Coroutine(this, routine);
            m_coroutines.Add(co);
            co.Step();
            return co;
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = EngineHost.FindMethod(GetType(), methodName);
            if (m == null) { throw new MissingMethodException(GetType().Name, methodName); }
            var args = m.GetParameters().Length == 0 ? null : new[] { value };
            var co = StartCoroutine((IEnumerator)m.Invoke(this, args));
            co.methodName = methodName;
            return co;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) { routine.stopped = true; } }

        public void StopCoroutine(IEnumerator routine) { foreach (var co in m_coroutines.Where(c => c.routine == routine)) { co.stopped = true; } }

        public void StopCoroutine(string methodName) { foreach (var co in m_coroutines.Where(c => c.methodName == methodName)) { co.stopped = true; } }

        public void StopAllCoroutines() { foreach (var co in m_coroutines) { co.stopped = true; } }

        public void Invoke(string methodName, float time)
        {
            m_invokes.Add(new EngineHost.Invocation { methodName = methodName, due = Time.time + time });
        }

        public void CancelInvoke() { m_invokes.Clear(); }

        public void CancelInvoke(string methodName) { m_invokes.RemoveAll(i => i.methodName == methodName); }

    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal string methodName;
        internal bool stopped;
        internal bool finished;
        internal object waitingFor;
        internal float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal bool IsWaiting
        {
            get
            {
                if (waitingFor == null) { return false; }
                if (waitingFor is WaitForSeconds) { return Time.time < resumeTime; }
                if (waitingFor is Coroutine) { return !((Coroutine)waitingFor).finished; }
                if (waitingFor is AsyncOperation) { return !((AsyncOperation)waitingFor).isDone; }
                if (waitingFor is WWW) { return !((WWW)waitingFor).isDone; }
                return false;
            }
        }

        /// <summary>Runs the routine until its next yield.</summary>
        internal void Step()
        {
            while (!stopped && !finished)
            {
                if (IsWaiting) { return; }
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception ex)
                {
                    finished = true;
                    Debug.LogException(ex);
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { finished = true; }
                    waitingFor = null;
                    continue;
                }
                var y = top.Current;
                waitingFor = y;
                if (y is IEnumerator) { stack.Push((IEnumerator)y); waitingFor = null; continue; }
                if (y is WaitForSeconds) { resumeTime = Time.time + ((WaitForSeconds)y).seconds; }
                if (y is Coroutine && ((Coroutine)y).finished) { waitingFor = null; }
                return;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get { return true; } }
        public virtual float progress { get { return isDone ? 1f : 0f; } }
    }
}

// Stand-in for the Unity engine (UnityEngine.GameObject): the component list, active state,
// messages by name and the tree copy that Instantiate uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        Transform m_transform;
        bool m_activeSelf = true;
        int m_layer;
        string m_tag = "Untagged";

        /// <summary>Objects loaded from an asset (a prefab) stay out of the scene until instantiated.</summary>
        internal bool IsAsset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            Components.Add(m_transform);
            EngineHost.AddRoot(this);
            foreach (var type in components) { AddComponent(type); }
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            IsAsset = asset;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            Components.Add(m_transform);
        }

        public Transform transform { get { return m_transform; } }

        public GameObject gameObject { get { return this; } }

        public int layer { get { return m_layer; } set { m_layer = value; } }

        public string tag { get { return m_tag; } set { m_tag = value; } }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get { return m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>In the running scene (not a prefab asset, not destroyed).</summary>
        internal bool IsLive
        {
            get
            {
                if (m_destroyed) { return false; }
                var root = transform.root.gameObject;
                return !root.IsAsset;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) { return; }
            bool before = activeInHierarchy;
            m_activeSelf = value;
            if (!IsLive) { return; }
            bool after = activeInHierarchy;
            if (before != after) { EngineHost.ActiveChanged(this, after); }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && !t.IsAssignableFrom(type) && GetComponent(t) == null) { AddComponent(t); }
                }
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(m_transform)) { return m_transform; }
                var replaced = (Transform)Activator.CreateInstance(type, true);
                replaced.m_gameObject = this;
                replaced.CopyFrom(m_transform);
                Components[Components.IndexOf(m_transform)] = replaced;
                m_transform = replaced;
                return replaced;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            EngineHost.InitSerializedFields(c);
            Components.Add(c);
            if (IsLive) { EngineHost.Awaken(c); }
            return c;
        }

        internal void RemoveComponent(Component c) { Components.Remove(c); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in Components) { if (type.IsInstanceOfType(c) && !c.m_destroyed) { return c; } }
            return null;
        }

        public Component GetComponent(string type)
        {
            return Components.FirstOrDefault(c => c.GetType().Name == type);
        }

        public T[] GetComponents<T>() { return Components.OfType<T>().ToArray(); }

        public Component[] GetComponents(Type type) { return Components.Where(type.IsInstanceOfType).ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        /// <summary>Fills the list (cleared first) with the components of the active tree.</summary>
        public void GetComponentsInChildren<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>());
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return SelfAndDescendants()
                .Where(go => includeInactive || go.activeInHierarchy)
                .SelectMany(go => go.Components.OfType<T>())
                .ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var c in Components.OfType<MonoBehaviour>().ToArray())
            {
                received |= EngineHost.Message(c, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>Finds an active GameObject by name, or by path from a root ("A/B").</summary>
        public static GameObject Find(string name)
        {
            foreach (var root in EngineHost.Roots)
            {
                if (name.Contains("/"))
                {
                    var path = name.TrimStart('/');
                    var first = path.Split('/')[0];
                    if (root.name != first) { continue; }
                    var t = path.Length == first.Length ? root.transform : root.transform.Find(path.Substring(first.Length + 1));
                    if (t != null && t.gameObject.activeInHierarchy) { return t.gameObject; }
                    continue;
                }
                var found = root.SelfAndDescendants().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
                if (found != null) { return found; }
            }
            return null;
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in transform.Children.ToArray())
            {
                foreach (var go in child.gameObject.SelfAndDescendants()) { yield return go; }
            }
        }

        /// <summary>Starts the messages of a tree that has just entered the scene.</summary>
        internal void StartLife()
        {
            foreach (var go in SelfAndDescendants().ToArray())
            {
                foreach (var c in go.Components.ToArray()) { EngineHost.Awaken(c); }
            }
        }

        /// <summary>Copies a GameObject tree; references inside it point at the copies.</summary>
        internal static GameObject CloneTree(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var clone = CloneNode(source, map);
            foreach (var pair in map)
            {
                if (pair.Value is Component && !(pair.Value is Transform)) { EngineHost.RemapReferences((Component)pair.Value, map); }
            }
            clone.transform.SetParent(parent, false);
            if (parent == null) { EngineHost.AddRoot(clone); }
            return clone;
        }

        static GameObject CloneNode(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false);
            go.m_activeSelf = source.m_activeSelf;
            go.m_layer = source.m_layer;
            go.m_tag = source.m_tag;
            map[source] = go;
            foreach (var c in source.Components)
            {
                if (c is Transform)
                {
                    var t = (Transform)Activator.CreateInstance(c.GetType(), true);
                    t.m_gameObject = go;
                    t.CopyFrom((Transform)c);
                    t.ClearHierarchy();
                    go.Components[0] = t;
                    go.m_transform = t;
                    map[c] = t;
                    continue;
                }
                var copy = EngineHost.CloneComponent(c);
                copy.m_gameObject = go;
                go.Components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.Children)
            {
                var childClone = CloneNode(child.gameObject, map);
                childClone.transform.SetParentRaw(go.transform);
            }
            return go;
        }
    }
}

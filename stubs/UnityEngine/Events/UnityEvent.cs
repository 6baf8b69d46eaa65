// Stand-in for the Unity engine's UnityEngine.Events (UnityAction, UnityEvent): listeners added in code, and the
// calls a view sets (a "m_calls" list of { "target": <path>, "method": <name> }: that method of the target's
// components, run before the listeners). A copied view's event keeps the view's calls, not the listeners.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [System.Serializable]
    public class PersistentCall
    {
        public GameObject target;
        public string method;
    }

    public abstract class UnityEventBase
    {
        List<PersistentCall> m_calls = new List<PersistentCall>();

        /// <summary>A copy for a copied view: its calls, aimed at the copied objects, and no listeners.</summary>
        internal UnityEventBase Copy(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.ClearListeners();
            copy.m_calls = m_calls.Select(c => new PersistentCall { target = map.ContainsKey(c.target) ? (GameObject)map[c.target] : c.target, method = c.method }).ToList();
            return copy;
        }

        protected abstract void ClearListeners();

        protected void InvokeCalls(object arg)
        {
            foreach (var call in m_calls)
            {
                foreach (var c in call.target.GetComponents<Component>()) { EngineHost.Message(c, call.method, arg); }
            }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { m_listeners.Add(call); }
        public void Invoke() { InvokeCalls(null); foreach (var l in m_listeners.ToArray()) { l(); } }
        protected override void ClearListeners() { m_listeners = new List<UnityAction>(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { m_listeners.Add(call); }
        public void Invoke(T0 arg0) { InvokeCalls(arg0); foreach (var l in m_listeners.ToArray()) { l(arg0); } }
        protected override void ClearListeners() { m_listeners = new List<UnityAction<T0>>(); }
    }
}

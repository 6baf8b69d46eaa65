// Stand-in for the Unity engine's Animator, driven by a controller asset (.controller, read like a data asset):
//   { "type": "UnityEngine.AnimatorOverrideController", "fields": { "states": [
//       { "name": "idle", "length": 1, "loop": true },
//       { "name": "attack", "length": 0.6, "trigger": "Attack", "next": "idle",
//         "events": [ { "time": 0.3, "functionName": "Attack" } ] },
//       { "name": "walk", "length": 1, "loop": true, "condition": "Walk", "next": "idle" } ] } }
// The first state is the default. A trigger, or a bool turning true ("condition"), enters the first state that
// names it, from any state; a state entered by a bool goes on to "next" when the bool turns false. A state that
// is neither looped nor followed stays, its normalizedTime going past 1. Animation events are sent to the
// Animator's GameObject when the state's time passes theirs, with the parameter the receiving method takes.
// The engine steps each live Animator once a frame after Update (EngineHost), by Time.deltaTime, or by
// Time.unscaledDeltaTime in AnimatorUpdateMode.UnscaledTime; activating its object starts it over. Nothing moves:
// only states, times and events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
    }

    [Serializable]
    public class AnimatorControllerState
    {
        public string name;
        public float length = 1f;
        public bool loop;
        public string next;
        public string trigger;
        public string condition;
        public List<AnimationEvent> events = new List<AnimationEvent>();
    }

    public class RuntimeAnimatorController : Object
    {
        public List<AnimatorControllerState> states = new List<AnimatorControllerState>();
    }

    public class AnimatorOverrideController : RuntimeAnimatorController { }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public struct AnimatorStateInfo
    {
        internal string m_name;

        public int fullPathHash { get { return Animator.StringToHash("Base Layer." + m_name); } }
        public int shortNameHash { get { return Animator.StringToHash(m_name); } }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }

        public bool IsName(string name) { return name == m_name || name == "Base Layer." + m_name; }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> m_parameters = new Dictionary<string, bool>();
        readonly HashSet<string> m_pending = new HashSet<string>();
        RuntimeAnimatorController m_controller;
        AnimatorControllerState m_state;
        float m_time;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_controller; }
            set { m_controller = value; m_state = null; m_time = 0f; }
        }

        public AnimatorUpdateMode updateMode { get; set; }

        /// <summary>A stable hash of a state name (Unity hashes names too).</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (var ch in name) { h = (h ^ ch) * 16777619; }
                return h;
            }
        }

        public void SetTrigger(string name) { m_parameters[name] = true; m_pending.Add(name); }

        public void ResetTrigger(string name) { m_parameters[name] = false; m_pending.Remove(name); }

        public void SetBool(string name, bool value)
        {
            bool old;
            m_parameters.TryGetValue(name, out old);
            m_parameters[name] = value;
            if (value && !old) { m_pending.Add(name); }
            if (!value) { m_pending.Remove(name); }
        }

        /// <summary>A bool, or whether a trigger is still waiting to be used.</summary>
        public bool GetBool(string name)
        {
            bool value;
            return m_parameters.TryGetValue(name, out value) && value;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            Play(StringToHash(stateName.StartsWith("Base Layer.") ? stateName : "Base Layer." + stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
        {
            var state = States.FirstOrDefault(s => StringToHash("Base Layer." + s.name) == stateNameHash || StringToHash(s.name) == stateNameHash);
            if (state == null) { Debug.LogWarning("Animator.Play: " + name + " has no such state"); return; }
            Enter(state, float.IsInfinity(normalizedTime) ? 0f : normalizedTime * state.length);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var state = Current;
            if (state == null) { return new AnimatorStateInfo { m_name = string.Empty }; }
            return new AnimatorStateInfo { m_name = state.name, length = state.length, normalizedTime = state.length > 0f ? m_time / state.length : 1f };
        }

        IEnumerable<AnimatorControllerState> States
        {
            get { return m_controller != null ? m_controller.states : Enumerable.Empty<AnimatorControllerState>(); }
        }

        AnimatorControllerState Current
        {
            get
            {
                if (m_state == null && m_controller != null && m_controller.states.Count > 0) { m_state = m_controller.states[0]; }
                return m_state;
            }
        }

        void Enter(AnimatorControllerState state, float time)
        {
            m_state = state;
            m_time = time;
        }

        /// <summary>Back to the default state with no parameters set, as an Animator is when its object is activated.</summary>
        internal void Rebind()
        {
            m_state = null;
            m_time = 0f;
            m_parameters.Clear();
            m_pending.Clear();
        }

        /// <summary>One frame of the state machine (called by the engine).</summary>
        internal void Step()
        {
            var state = Current;
            if (state == null) { return; }
            var entered = States.FirstOrDefault(s => (s.trigger != null && m_pending.Contains(s.trigger)) || (s.condition != null && m_pending.Contains(s.condition)));
            if (entered != null)
            {
                var key = entered.trigger != null && m_pending.Contains(entered.trigger) ? entered.trigger : entered.condition;
                m_pending.Remove(key);
                if (key == entered.trigger) { m_parameters[key] = false; }
                Enter(entered, 0f);
                state = entered;
            }
            else if (state.condition != null && !GetBool(state.condition) && state.next != null)
            {
                state = Follow(state.next);
            }
            var dt = updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            var from = m_time;
            m_time += dt;
            foreach (var e in state.events.Where(e => e.time >= from && e.time < m_time).ToList())
            {
                Fire(e);
                if (m_state != state) { return; }
            }
            if (m_time < state.length) { return; }
            if (state.loop)
            {
                m_time -= state.length;
                foreach (var e in state.events.Where(e => e.time < m_time).ToList()) { Fire(e); }
            }
            else if (state.next != null && state.condition == null)
            {
                Follow(state.next);
            }
        }

        AnimatorControllerState Follow(string next)
        {
            var state = States.First(s => s.name == next);
            Enter(state, 0f);
            return state;
        }

        void Fire(AnimationEvent e)
        {
            foreach (var b in gameObject.GetComponents<MonoBehaviour>())
            {
                var m = EngineHost.FindMethod(b.GetType(), e.functionName);
                if (m == null) { continue; }
                var ps = m.GetParameters();
                object arg = null;
                if (ps.Length == 1)
                {
                    var t = ps[0].ParameterType;
                    arg = t == typeof(float) ? e.floatParameter : t == typeof(int) ? e.intParameter : t == typeof(string) ? (object)e.stringParameter : e;
                }
                EngineHost.Message(b, e.functionName, arg);
            }
        }
    }
}

// Stand-in for the Unity engine's Animator: records the calls it gets, holds its parameters and sends the animation events that the host lists.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>Every call made to this animator, in order (for the host and tests).</summary>
        [NonSerialized] public readonly List<EngineStub.AnimatorCall> RecordedCalls = new List<EngineStub.AnimatorCall>();
        [NonSerialized] private readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
        [NonSerialized] private string m_state = "";

        /// <summary>The controller's entry state, which the animator plays whenever it is enabled (controller data: set by a scene builder).</summary>
        public string entryState = "";

        /// <summary>Whether the animator runs: enabled, on an active object.</summary>
        private bool Running => !m_destroyed && m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy;

        /// <summary>
        /// Switches to the state and schedules its listed events. Without a normalized time, playing the state that is
        /// still running (its events pending) carries on with it, as the engine does.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Record("Play", stateName, null);
            if (!Running) return;
            if (stateName == m_state && float.IsNegativeInfinity(normalizedTime) && EngineStub.AnimationEvents.HasPending(this, stateName)) return;
            EngineStub.AnimationEvents.Cancel(this);
            m_state = stateName ?? "";
            EngineStub.AnimationEvents.Schedule(this, m_state);
        }

        public void SetBool(string name, bool value)
        {
            Record("SetBool", name, value);
            var was = GetBool(name);
            m_parameters[name] = value;
            if (value && !was && Running) EngineStub.AnimationEvents.Schedule(this, name);
        }

        public bool GetBool(string name) => m_parameters.TryGetValue(name, out var v) && v is bool b && b;

        private void Record(string method, string name, object value)
        {
            RecordedCalls.Add(new EngineStub.AnimatorCall { Method = method, Name = name, Value = value, Time = Time.time });
        }

        private void OnEnable()
        {
            if (!string.IsNullOrEmpty(entryState)) Play(entryState);
        }

        /// <summary>A disabled or deactivated animator stops: its pending events are dropped and it starts over when enabled.</summary>
        private void OnDisable()
        {
            EngineStub.AnimationEvents.Cancel(this);
            m_state = "";
        }
    }
}

namespace EngineStub
{
    /// <summary>One call recorded by an Animator.</summary>
    public struct AnimatorCall
    {
        public string Method;
        public string Name;
        public object Value;
        public float Time;

        public override string ToString() => Value == null ? Method + "(" + Name + ")" : Method + "(" + Name + ", " + Value + ")";
    }

    /// <summary>
    /// The animation events that the game's clips would fire, listed by the host: when an Animator on an active object
    /// plays a listed state (Play) or gets a listed bool turned on (SetBool true), each entry's
    /// method is sent to the animator's object with SendMessage after its delay in scaled time.
    /// </summary>
    public static class AnimationEvents
    {
        private class Entry
        {
            public string State;
            public float Delay;
            public string Method;
        }

        private class Pending
        {
            public Animator Animator;
            public string State;
            public float At;
            public string Method;
        }

        private static readonly List<Entry> s_table = new List<Entry>();
        private static readonly List<Pending> s_pending = new List<Pending>();

        static AnimationEvents()
        {
            World.Ticking += Fire;
            World.Resetting += () => s_pending.Clear();
        }

        /// <summary>Lists an event: <paramref name="method"/> is sent <paramref name="delay"/> seconds after <paramref name="state"/> starts.</summary>
        public static void Add(string state, float delay, string method)
        {
            s_table.Add(new Entry { State = state, Delay = delay, Method = method });
        }

        /// <summary>Empties the table (events already scheduled stay).</summary>
        public static void Clear() => s_table.Clear();

        internal static bool HasPending(Animator animator, string state) => s_pending.Any(p => p.Animator == (object)animator && p.State == state);

        internal static void Schedule(Animator animator, string state)
        {
            foreach (var e in s_table)
                if (e.State == state)
                    s_pending.Add(new Pending { Animator = animator, State = state, At = World.Time + e.Delay, Method = e.Method });
        }

        internal static void Cancel(Animator animator) => s_pending.RemoveAll(p => p.Animator == (object)animator);

        private static void Fire()
        {
            if (s_pending.Count == 0) return;
            var due = s_pending.Where(p => p.At <= World.Time + 1e-5f).OrderBy(p => p.At).ToList();
            foreach (var p in due)
            {
                if (!s_pending.Remove(p)) continue;
                var a = p.Animator;
                if (a.m_destroyed || !a.m_enabled || a.m_gameObject == null || !a.m_gameObject.activeInHierarchy) continue;
                a.m_gameObject.SendMessage(p.Method, SendMessageOptions.DontRequireReceiver);
            }
            s_pending.RemoveAll(p => p.Animator.m_destroyed);
        }
    }
}

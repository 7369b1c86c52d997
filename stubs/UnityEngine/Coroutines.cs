// Stand-in for the Unity engine's coroutines, yield instructions and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EngineStub;

namespace UnityEngine
{
    public class YieldInstruction
    {
        /// <summary>Whether a coroutine that yielded this must keep waiting (overridden by the stand-ins' own waits).</summary>
        internal virtual bool KeepWaiting(Coroutine waiter) => false;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_end = -1;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_end < 0) m_end = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_end - 1e-5f) return true;
                m_end = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting => !m_predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal float m_resumeAt;
        internal int m_frame;
        internal bool m_done;

        internal override bool KeepWaiting(Coroutine waiter) => !m_done;
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal static void Clear() => s_running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = owner, m_root = routine };
            c.m_stack.Push(routine);
            s_running.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine c)
        {
            if (c == null) return;
            c.m_done = true;
            s_running.Remove(c);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var c in s_running.Where(c => c.m_owner == (object)owner && c.m_root == routine).ToArray())
                Stop(owner, c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in s_running.Where(c => c.m_owner == (object)owner).ToArray())
                Stop(owner, c);
        }

        /// <summary>Resumes the coroutines whose wait is over; the end-of-frame pass serves WaitForEndOfFrame only.</summary>
        internal static void Run(bool endOfFrame)
        {
            foreach (var c in s_running.ToArray())
            {
                if (c.m_done) continue;
                // Unity stops an object's coroutines at the moment the object is deactivated. This
                // stub stops them only when this pass finds the object inactive, so a coroutine
                // whose object is deactivated and reactivated between two passes resumes where it
                // was.
                if (!c.m_owner || !c.m_owner.gameObject.activeInHierarchy) { Stop(c.m_owner, c); continue; }
                if (c.m_wait is WaitForEndOfFrame != endOfFrame) continue;
                if (!Ready(c)) continue;
                Advance(c);
            }
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.m_wait)
            {
                case null:
                    return c.m_frame < Time.frameCount;
                case WaitForSeconds _:
                    return Time.time >= c.m_resumeAt - 1e-5f;
                case WaitForEndOfFrame _:
                    return true;
                case YieldInstruction y:
                    return !y.KeepWaiting(c);
                default:
                    return c.m_frame < Time.frameCount;
            }
        }

        private static void Advance(Coroutine c)
        {
            c.m_wait = null;
            while (!c.m_done)
            {
                var top = c.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    World.LogException(e);
                    Stop(c.m_owner, c);
                    return;
                }
                if (c.m_done) return;
                if (!moved)
                {
                    c.m_stack.Pop();
                    if (c.m_stack.Count == 0) { Stop(c.m_owner, c); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.m_stack.Push(nested);
                    continue;
                }
                c.m_wait = y;
                c.m_frame = Time.frameCount;
                if (y is WaitForSeconds w) c.m_resumeAt = Time.time + w.m_Seconds;
                return;
            }
        }
    }

    internal static class Invokes
    {
        private class Entry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float At;
            public float Repeat;
        }

        private static readonly List<Entry> s_entries = new List<Entry>();

        internal static void Clear() => s_entries.Clear();

        internal static void Add(MonoBehaviour owner, string method, float time, float repeat) =>
            s_entries.Add(new Entry { Owner = owner, Method = method, At = Time.time + time, Repeat = repeat });

        internal static void Cancel(MonoBehaviour owner, string method) =>
            s_entries.RemoveAll(e => e.Owner == (object)owner && (method == null || e.Method == method));

        internal static void Run()
        {
            foreach (var e in s_entries.ToArray())
            {
                if (!e.Owner) { s_entries.Remove(e); continue; }
                if (e.At > Time.time + 1e-5f || !e.Owner.gameObject.activeInHierarchy) continue;
                if (e.Repeat > 0) e.At += e.Repeat;
                else s_entries.Remove(e);
                World.CallMessage(e.Owner, e.Method);
            }
        }
    }
}

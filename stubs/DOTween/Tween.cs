// Stand-in for DOTween: the Tween, Tweener and Sequence types, their callbacks, eases and loop types.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using EngineStub;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>The easing curves that the game uses.</summary>
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InBack
    }

    public enum LoopType
    {
        /// <summary>Each loop starts again from the start value.</summary>
        Restart,
        /// <summary>Every second loop plays backwards.</summary>
        Yoyo
    }

    /// <summary>
    /// A tween or sequence. It is created playing, advances on the frame loop by scaled time, waits its delay, plays its
    /// loops, fires onComplete at the end and is then killed. A tween placed in a sequence is driven by that sequence.
    /// </summary>
    public abstract class Tween
    {
        public TweenCallback onComplete;

        internal object m_target;
        internal float m_delay;
        internal float m_elapsedDelay;
        internal float m_duration;
        internal int m_loops = 1;
        internal LoopType m_loopType = LoopType.Restart;
        internal Ease m_ease;
        internal bool m_speedBased;
        internal bool m_active = true;
        internal bool m_playing = true;
        internal bool m_started;
        internal bool m_complete;
        internal float m_position;
        internal int m_completedLoops;
        internal Sequence m_parent;

        internal Tween(Ease ease)
        {
            m_ease = ease;
            TweenManager.Add(this);
        }

        /// <summary>Runs when the tween first plays (after its delay): a tweener reads its start value here.</summary>
        internal abstract void Startup();

        /// <summary>Shows the tween at <paramref name="to"/> seconds into loop number <paramref name="loop"/>, coming from <paramref name="from"/>.</summary>
        internal abstract void Render(float from, float to, int loop);

        /// <summary>Time this tween takes inside a sequence: delay plus all loops (an endless loop counts once).</summary>
        internal float NestedDuration => m_delay + m_duration * NestedLoops;

        internal int NestedLoops => m_loops < 1 ? 1 : m_loops;

        internal bool TargetDestroyed => m_target is UnityEngine.Object o && !UnityEngine.Object.IsAlive(o);

        internal Tween Root
        {
            get
            {
                var t = this;
                while (t.m_parent != null) t = t.m_parent;
                return t;
            }
        }

        /// <summary>One frame of a root tween: the delay first, then the tween itself.</summary>
        internal void Update(float dt)
        {
            if (m_elapsedDelay < m_delay)
            {
                m_elapsedDelay += dt;
                if (m_elapsedDelay < m_delay) return;
                dt = m_elapsedDelay - m_delay;
                m_elapsedDelay = m_delay;
            }
            Advance(dt);
        }

        /// <summary>Moves a root tween forward by <paramref name="dt"/> seconds across its loops; completes it at the end.</summary>
        internal void Advance(float dt)
        {
            if (!m_started)
            {
                m_started = true;
                Startup();
                if (!m_active) return;
            }
            while (true)
            {
                var left = m_duration - m_position;
                var loopEnds = dt >= left;
                var from = m_position;
                m_position = loopEnds ? m_duration : m_position + dt;
                dt = loopEnds ? dt - left : 0;
                Render(from, m_position, m_completedLoops);
                if (!m_active || !loopEnds) return;
                if (m_loops >= 0 && m_completedLoops + 1 >= Math.Max(1, m_loops))
                {
                    Finish();
                    return;
                }
                if (m_duration <= 0 && m_loops < 0) return;
                m_completedLoops++;
                m_position = 0;
                if (m_loopType == LoopType.Restart) RestartLoop();
                Render(0, 0, m_completedLoops);
                if (!m_active || dt <= 0) return;
            }
        }

        /// <summary>Called when a Restart loop begins again.</summary>
        internal virtual void RestartLoop()
        {
        }

        private void Finish()
        {
            m_complete = true;
            m_playing = false;
            var callback = onComplete;
            if (callback != null) World.Guard(() => callback());
            if (m_active) Deactivate();
        }

        /// <summary>Jumps a root tween to its end; endless loops cannot complete.</summary>
        internal void CompleteNow()
        {
            if (!m_active || m_complete || m_parent != null || m_loops < 0) return;
            m_elapsedDelay = m_delay;
            Advance(float.PositiveInfinity);
        }

        internal void KillNow(bool complete)
        {
            if (!m_active || m_parent != null) return;
            if (complete)
            {
                CompleteNow();
                if (!m_active) return;
            }
            Deactivate();
        }

        internal virtual void Deactivate()
        {
            m_active = false;
            m_playing = false;
        }

        /// <summary>Shows a tween that sits in a sequence at <paramref name="local"/> seconds from its insertion point.</summary>
        internal void GotoNested(float local, bool forward)
        {
            var pos = local - m_delay;
            if (pos < 0)
            {
                if (!m_started) return;
                pos = 0;
            }
            if (!m_started)
            {
                m_started = true;
                Startup();
            }
            var loops = NestedLoops;
            var full = m_duration * loops;
            var done = pos >= full;
            int loop;
            float p;
            if (done)
            {
                loop = loops - 1;
                p = m_duration;
            }
            else
            {
                loop = Math.Min(loops - 1, (int)(pos / m_duration));
                p = pos - loop * m_duration;
            }
            var from = loop == m_completedLoops ? m_position : forward ? 0 : m_duration;
            if (forward && loop != m_completedLoops && m_loopType == LoopType.Restart) RestartLoop();
            Render(from, p, loop);
            m_position = p;
            m_completedLoops = loop;
            if (done && !m_complete && forward)
            {
                m_complete = true;
                var callback = onComplete;
                if (callback != null && !Sequence.s_muteNested) World.Guard(() => callback());
            }
            else if (!done)
            {
                m_complete = false;
            }
        }
    }

    /// <summary>A tween that drives one value from its current state to an end value.</summary>
    public abstract class Tweener : Tween
    {
        internal Tweener()
            : base(Ease.OutQuad)
        {
        }

        /// <summary>Writes the value for the eased progress (0 = start, 1 = end; eases such as InBack go outside that range).</summary>
        internal abstract void Apply(float easedProgress);

        internal override void Render(float from, float to, int loop)
        {
            var t = m_duration > 0 ? to / m_duration : 1;
            if (m_loopType == LoopType.Yoyo && loop % 2 == 1) t = 1 - t;
            Apply(EaseCurves.Evaluate(m_ease, t));
        }
    }

    /// <summary>A timeline of tweens and intervals that plays as one tween.</summary>
    public sealed class Sequence : Tween
    {
        internal static bool s_muteNested;

        private struct Entry
        {
            public Tween Tween;
            public float Start;
            public float End => Start + Tween.NestedDuration;
        }

        private List<Entry> m_entries = new List<Entry>();

        internal Sequence()
            : base(Ease.Linear)
        {
        }

        internal void Add(float at, Tween t)
        {
            if (m_started || t == null || !t.m_active || t.m_parent != null || t == this || t.m_started)
            {
                UnityEngine.Debug.LogWarning("DOTween: a tween can only join a sequence that has not started yet, once, before it starts itself");
                return;
            }
            t.m_parent = this;
            t.m_playing = false;
            m_entries.Add(new Entry { Tween = t, Start = at });
            m_duration = Math.Max(m_duration, at + t.NestedDuration);
        }

        internal void AddInterval(float interval)
        {
            if (!m_started) m_duration += interval;
        }

        internal override void Startup()
        {
            m_entries = m_entries.OrderBy(e => e.Start).ToList();
        }

        private float TimeAt(float position, int loop)
        {
            if (m_duration <= 0) return 0;
            var u = position / m_duration;
            if (m_loopType == LoopType.Yoyo && loop % 2 == 1) u = 1 - u;
            return m_duration * EaseCurves.Evaluate(m_ease, u);
        }

        internal override void Render(float from, float to, int loop)
        {
            var a = TimeAt(from, loop);
            var b = TimeAt(to, loop);
            var forward = b >= a;
            var count = m_entries.Count;
            for (var i = 0; i < count; i++)
            {
                var e = m_entries[forward ? i : count - 1 - i];
                if (forward ? e.Start > b || e.End < a : e.Start > a || e.End < b) continue;
                if (e.Tween.TargetDestroyed)
                {
                    // Safe mode: a tween whose target is gone ends its whole sequence.
                    Root.Deactivate();
                    return;
                }
                e.Tween.GotoNested(b - e.Start, forward);
                if (!m_active) return;
            }
        }

        internal override void RestartLoop()
        {
            for (var i = m_entries.Count - 1; i >= 0; i--)
                if (m_entries[i].Tween.m_started)
                    m_entries[i].Tween.GotoNested(0, false);
        }

        internal void CompleteNow(bool withCallbacks)
        {
            s_muteNested = !withCallbacks;
            try
            {
                CompleteNow();
            }
            finally
            {
                s_muteNested = false;
            }
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (var e in m_entries)
                e.Tween.Deactivate();
        }
    }

    internal static class EaseCurves
    {
        private const float BackOvershoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return -t * (t - 2);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
                case Ease.InBack:
                    return t * t * ((BackOvershoot + 1) * t - BackOvershoot);
                default:
                    return t;
            }
        }
    }
}

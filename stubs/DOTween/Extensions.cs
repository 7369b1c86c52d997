// Stand-in for DOTween: the settings chained onto a tween (TweenSettingsExtensions) and its controls (TweenExtensions).
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.m_active) t.m_ease = ease;
            return t;
        }

        /// <summary>Waits this many seconds before the tween starts (once, not between loops). Ignored once the tween is in a sequence.</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.m_active && !t.m_started && t.m_parent == null) t.m_delay = Math.Max(0, delay);
            return t;
        }

        /// <summary>Plays the tween <paramref name="loops"/> times; -1 loops forever. Ignored once the tween is in a sequence.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t == null || !t.m_active || t.m_started || t.m_parent != null) return t;
            t.m_loops = loops < 0 ? -1 : Math.Max(1, loops);
            t.m_loopType = loopType;
            return t;
        }

        /// <summary>Ties the tween to an object, so DOTween.Kill/Complete/IsTweening find it and it dies with a destroyed object.</summary>
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.m_active) t.m_target = target;
            return t;
        }

        /// <summary>Reads the duration as a speed (units per second); the real duration follows from the distance at start.</summary>
        public static T SetSpeedBased<T>(this T t) where T : Tween
        {
            if (t != null && t.m_active && !t.m_started && !(t is Sequence)) t.m_speedBased = true;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_active) t.onComplete = action;
            return t;
        }

        /// <summary>Adds a tween at the current end of the sequence.</summary>
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && s.m_active) s.Add(s.m_duration, t);
            return s;
        }

        /// <summary>Adds a tween at the given time of the sequence, alongside whatever plays then.</summary>
        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            if (s != null && s.m_active) s.Add(Math.Max(0, atPosition), t);
            return s;
        }

        /// <summary>Adds an empty stretch of time at the end of the sequence.</summary>
        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && s.m_active) s.AddInterval(Math.Max(0, interval));
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Plays or resumes the tween (tweens play as soon as they are created; this also resumes a paused one).</summary>
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.m_active && t.m_parent == null && !t.m_complete) t.m_playing = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.m_active && t.m_parent == null) t.m_playing = false;
            return t;
        }

        /// <summary>Kills the tween; with <paramref name="complete"/> it first jumps to its end and fires onComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            t?.KillNow(complete);
        }

        /// <summary>False once the tween was killed (also after it completed, since completed tweens are killed).</summary>
        public static bool IsActive(this Tween t)
        {
            return t != null && t.m_active;
        }

        /// <summary>Whether a live tween has played to its end; a killed tween is invalid and answers false.</summary>
        public static bool IsComplete(this Tween t)
        {
            return t != null && t.m_active && t.m_complete;
        }

        /// <summary>One loop's duration, or all loops' (infinity for endless loops).</summary>
        public static float Duration(this Tween t, bool includeLoops = true)
        {
            if (t == null) return 0;
            if (!includeLoops) return t.m_duration;
            return t.m_loops < 0 ? float.PositiveInfinity : t.m_duration * t.m_loops;
        }

        /// <summary>For a coroutine: waits until the tween completes or is killed.</summary>
        public static YieldInstruction WaitForCompletion(this Tween t)
        {
            return new TweenCompletion(t);
        }

        private sealed class TweenCompletion : YieldInstruction
        {
            private readonly Tween m_tween;

            internal TweenCompletion(Tween tween)
            {
                m_tween = tween;
            }

            internal override bool KeepWaiting(Coroutine waiter) => m_tween != null && m_tween.m_active && !m_tween.m_complete;
        }
    }
}

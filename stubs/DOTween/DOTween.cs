// Stand-in for DOTween: the DOTween and DOVirtual entry points and the frame-loop driver that advances the tweens.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using EngineStub;

namespace DG.Tweening
{
    /// <summary>Creates sequences and controls the running tweens by target.</summary>
    public static class DOTween
    {
        public static Sequence Sequence()
        {
            return new Sequence();
        }

        /// <summary>Kills the running tweens of a target (those not inside a sequence); returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            var count = 0;
            foreach (var t in TweenManager.WithTarget(targetOrId))
            {
                t.KillNow(complete);
                count++;
            }
            return count;
        }

        /// <summary>Jumps the tweens of a target to their end; <paramref name="withCallbacks"/> also fires the callbacks of the tweens inside sequences.</summary>
        public static int Complete(object targetOrId, bool withCallbacks = false)
        {
            var count = 0;
            foreach (var t in TweenManager.WithTarget(targetOrId))
            {
                if (t.m_complete || t.m_loops < 0) continue;
                if (t is Sequence s) s.CompleteNow(withCallbacks);
                else t.CompleteNow();
                count++;
            }
            return count;
        }

        /// <summary>Whether a tween of the target is alive (playing or paused).</summary>
        public static bool IsTweening(object targetOrId)
        {
            return TweenManager.WithTarget(targetOrId).Count > 0;
        }
    }

    /// <summary>Tweens that drive no object but call back with the value.</summary>
    public static class DOVirtual
    {
        /// <summary>Tweens a float from <paramref name="from"/> to <paramref name="to"/>, passing each step's value to the callback.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            var value = from;
            return Tweeners.ForFloat(() => value, x =>
            {
                value = x;
                if (onVirtualUpdate != null) World.Guard(() => onVirtualUpdate(value));
            }, to, duration, null);
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>Keeps the running root tweens and advances them once a frame, after LateUpdate, by scaled time.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> s_tweens = new List<Tween>();

        static TweenManager()
        {
            World.Ticking += Tick;
            World.Resetting += Clear;
        }

        internal static void Add(Tween t)
        {
            s_tweens.Add(t);
        }

        /// <summary>The live root tweens (not inside a sequence) whose target is the given object.</summary>
        internal static List<Tween> WithTarget(object target)
        {
            var found = new List<Tween>();
            if (target == null) return found;
            foreach (var t in s_tweens)
                if (t.m_active && t.m_parent == null && ReferenceEquals(t.m_target, target))
                    found.Add(t);
            return found;
        }

        private static void Tick()
        {
            if (s_tweens.Count == 0) return;
            var dt = UnityEngine.Time.deltaTime;
            foreach (var t in s_tweens.ToArray())
            {
                if (!t.m_active || t.m_parent != null) continue;
                if (t.TargetDestroyed)
                {
                    // Safe mode: a tween whose target was destroyed is killed quietly.
                    t.KillNow(false);
                    continue;
                }
                if (!t.m_playing) continue;
                try
                {
                    t.Update(dt);
                }
                catch (Exception e)
                {
                    World.LogException(e);
                    t.Root.Deactivate();
                }
            }
            s_tweens.RemoveAll(t => !t.m_active || t.m_parent != null);
        }

        private static void Clear()
        {
            foreach (var t in s_tweens)
                t.Deactivate();
            s_tweens.Clear();
        }
    }
}

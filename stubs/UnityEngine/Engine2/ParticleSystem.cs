// Stand-in for the Unity engine's ParticleSystem: play state, emitted particles that age on the frame loop, and the main module's values.
using System;
using System.Collections.Generic;
using EngineStub;

namespace UnityEngine
{
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        private static readonly List<ParticleSystem> s_aging = new List<ParticleSystem>();

        [SerializeField] private float m_StartLifetime = 5;
        [SerializeField] private float m_StartSize = 1;
        [SerializeField] private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        [NonSerialized] private readonly List<Particle> m_particles = new List<Particle>();
        [NonSerialized] private bool m_playing;
        [NonSerialized] private bool m_paused;

        static ParticleSystem()
        {
            World.Resetting += () => s_aging.Clear();
            World.Ticking += Age;
        }

        public bool isPlaying => m_playing;
        public MainModule main => new MainModule(this);

        /// <summary>
        /// Unlike Unity, playing emits nothing over time, since there is no emission rate.
        /// Particles appear only through Emit or SetParticles, and Play only sets the flags that
        /// isPlaying and Age read.
        /// </summary>
        public void Play(bool withChildren = true)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.m_playing = true;
                ps.m_paused = false;
            }
        }

        /// <summary>Stops emitting; particles already out live on until their lifetime ends.</summary>
        public void Stop(bool withChildren = true)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.m_playing = false;
                ps.m_paused = false;
            }
        }

        /// <summary>Freezes the system and its particles.</summary>
        public void Pause(bool withChildren = true)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.m_playing = false;
                ps.m_paused = true;
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (var ps in Family(withChildren))
                ps.m_particles.Clear();
        }

        /// <summary>
        /// Unity places each emitted particle by the shape module and gives it the start speed.
        /// Here every particle starts at the origin with zero velocity, taking only its lifetime,
        /// size and colour from the system.
        /// </summary>
        public void Emit(int count)
        {
            for (var i = 0; i < count; i++)
                Add(new Particle { startLifetime = m_StartLifetime, remainingLifetime = m_StartLifetime, startSize = m_StartSize, startColor = m_StartColor.color });
        }

        public void Emit(EmitParams emitParams, int count)
        {
            for (var i = 0; i < count; i++)
            {
                var lifetime = emitParams.m_startLifetime ?? m_StartLifetime;
                Add(new Particle
                {
                    position = emitParams.m_position ?? Vector3.zero,
                    velocity = emitParams.m_velocity ?? Vector3.zero,
                    startLifetime = lifetime,
                    remainingLifetime = lifetime,
                    startSize = emitParams.m_startSize ?? m_StartSize,
                    startColor = emitParams.m_startColor ?? (Color32)m_StartColor.color,
                });
            }
        }

        /// <summary>Replaces the live particles with the first <paramref name="size"/> of the array.</summary>
        public void SetParticles(Particle[] particles, int size)
        {
            m_particles.Clear();
            for (var i = 0; i < Math.Min(size, particles.Length); i++)
                if (particles[i].remainingLifetime > 0)
                    m_particles.Add(particles[i]);
            Track();
        }

        private void Add(Particle p)
        {
            if (p.remainingLifetime <= 0) return;
            m_particles.Add(p);
            Track();
        }

        private void Track()
        {
            if (m_particles.Count > 0 && !s_aging.Contains(this)) s_aging.Add(this);
        }

        private IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            if (!withChildren || m_gameObject == null) return new[] { this };
            return m_gameObject.GetComponentsInChildren<ParticleSystem>(true);
        }

        /// <summary>Ages and moves the particles of running systems on active objects by the scaled frame time.</summary>
        private static void Age()
        {
            var dt = Time.deltaTime;
            foreach (var ps in s_aging.ToArray())
            {
                if (ps.m_destroyed || ps.m_particles.Count == 0)
                {
                    s_aging.Remove(ps);
                    continue;
                }
                if (ps.m_paused || ps.m_gameObject == null || !ps.m_gameObject.activeInHierarchy) continue;
                for (var i = ps.m_particles.Count - 1; i >= 0; i--)
                {
                    var p = ps.m_particles[i];
                    p.remainingLifetime -= dt;
                    p.position += p.velocity * dt;
                    if (p.remainingLifetime <= 0) ps.m_particles.RemoveAt(i);
                    else ps.m_particles[i] = p;
                }
            }
        }

        /// <summary>A view of the system's main settings, as the engine gives it.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system) { m_system = system; }

            public float startLifetimeMultiplier { get { return m_system.m_StartLifetime; } set { m_system.m_StartLifetime = value; } }
            public float startSizeMultiplier { get { return m_system.m_StartSize; } set { m_system.m_StartSize = value; } }
            public MinMaxGradient startColor { get { return m_system.m_StartColor; } set { m_system.m_StartColor = value; } }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public MinMaxGradient(Color color) { this.color = color; }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
        }

        /// <summary>Values for Emit; each one left unset takes the system's own setting.</summary>
        public struct EmitParams
        {
            internal Vector3? m_position;
            internal Vector3? m_velocity;
            internal float? m_startSize;
            internal float? m_startLifetime;
            internal Color32? m_startColor;

            public Vector3 position { get { return m_position ?? Vector3.zero; } set { m_position = value; } }
            public Vector3 velocity { get { return m_velocity ?? Vector3.zero; } set { m_velocity = value; } }
            public float startSize { get { return m_startSize ?? 0; } set { m_startSize = value; } }
            public float startLifetime { get { return m_startLifetime ?? 0; } set { m_startLifetime = value; } }
            public Color32 startColor { get { return m_startColor ?? new Color32(0, 0, 0, 0); } set { m_startColor = value; } }
        }
    }
}

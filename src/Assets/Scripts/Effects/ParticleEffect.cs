using UnityEngine;

namespace Assets.Scripts.Effects
{
    /// <summary>
    /// A pooled effect made of the particle system on its own object (explosions, smoke). Each spawn restarts the
    /// particles; the lifetime countdown of Effect frees it again.
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleEffect : Effect
    {
        public override void Spawned()
        {
            var particles = GetComponent<ParticleSystem>();
            particles.Clear();
            particles.Play();
        }
    }
}

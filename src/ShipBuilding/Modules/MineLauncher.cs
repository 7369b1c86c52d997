/*
 * Turns the gun into a launcher that drops a series of mines instead of shooting. Shoot only
 * starts deployment and parks the cooldown at float.MaxValue so the base targeting cannot fire
 * again. ModuleUpdate then releases one configured mine per deploy delay at the launcher's
 * position, and after the last mine it restores a randomized cooldown.
 */
using UnityEngine;
using ShipBuilding;
using ShipBuilding.Projectiles;
using Audio;

namespace ShipBuilding.Modules
{
	public class MineLauncher:Gun {

        [SerializeField]
        private int m_mineCount;
        [SerializeField]
        private float m_deployDelay;
        [SerializeField]
        private float m_mineExplosionRadius;
        [SerializeField]
        private float m_mineExplosionForce;
        [SerializeField]
        private Mine m_minePrefab;
        [SerializeField]
        private float m_mineLifetime;
        [SerializeField]
        private float m_mineSameModuleDamageMultiplier;
        private bool m_deploying;
        private int m_deployedCount;
        private float m_deployTimer;

        public float mineExplosionRadius { get { return m_mineExplosionRadius; } set { m_mineExplosionRadius = value;} }
        public int mineCount { get { return m_mineCount; } set { m_mineCount = value; } }
        public float mineExplosionForce { get { return m_mineExplosionForce; } set { m_mineExplosionForce = value; } }

        public float mineLifetime { get { return m_mineLifetime; } set { m_mineLifetime = value; } }

		protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {
            m_deploying = true;
            m_deployedCount = 0;
            // Subtracting frame times from float.MaxValue leaves it huge, so TryToFire cannot fire
            // again until deployment ends and resets this.
            m_timeToNextAttack = float.MaxValue;

        }

		protected override void ModuleUpdate ()
		{
			base.ModuleUpdate ();

            // The deploy timer runs even when not deploying, so if it has already elapsed the
            // first mine drops on the same update that Shoot starts deployment.
            m_deployTimer -= Time.deltaTime;

            if (m_deploying && m_deployTimer < 0)
            {

				BehaviourSingleton<AudioManager>.Instance.Play (AudioManager.Channel.SoundEffectsShoot, m_shootSounds, 0);
                m_deployTimer = m_deployDelay;

                Mine mine = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_minePrefab) as Mine;

                mine.SetSide(m_side);
                mine.lifetime = m_mineLifetime;
                mine.aliveTime = m_mineLifetime;
                mine.damage = m_dmg;
                mine.explosionRadius = m_mineExplosionRadius;
                mine.explosionForce = m_mineExplosionForce;
                mine.transform.position = Transform.position;
                mine.sameModuleDamageMultiplier = m_mineSameModuleDamageMultiplier;
				mine.owner = this;

                m_deployedCount++;
                // The count is checked after spawning, so a mine count of zero or one still drops
                // exactly one mine. With three mines and a 0.5 delay, mines drop about 0.5 seconds
                // apart and the cooldown restarts after the third.
                if (m_deployedCount >= m_mineCount)
                {
                    m_deploying = false;

                    m_timeToNextAttack = randomizedAttackTime;
                }
            }
        }
    }

}

/*
 * Turns the gun into a launcher that fires a salvo of homing missiles at the chosen enemy. Shoot
 * plays one sound, then for each missile picks a launch angle, applies recoil to the own ship,
 * gets a configured missile from SpawnProjectile and gives it a starting velocity. SpawnProjectile
 * takes a missile from the projectile cache and copies this launcher's settings, target and side
 * into it; it is virtual so subclasses can change how missiles are made. The cooldown resets once
 * the whole salvo is out.
 */
using UnityEngine;
using ShipBuilding;
using System;
using ShipBuilding.Projectiles;
using Audio;

namespace ShipBuilding.Modules
{
	public class Missile:Gun {


		/// <summary>
		/// Random launches each missile in any direction; Straight keeps it within the shoot spread
		/// of the line to the target.
		/// </summary>
		public enum ShootTypes
		{
			Straight = 0,
			Random = 1
		}

        [SerializeField]
        private ShootTypes m_shootType;
        [SerializeField]
        private float m_missileExplosionRadius;
        [SerializeField]
        private int m_missileCount;
        [SerializeField]
        private float m_missileExplosionForce;
        [SerializeField]
        private float m_missileExplosionPush;
        [SerializeField]
        private ShipBuilding.Projectiles.Missile m_missilePrefab;
        [SerializeField]
        private float m_missileLifetime;
        [SerializeField]
        private float m_missileSpeed;
        [SerializeField]
        private float m_missileStartSpeed;
        [SerializeField]
        private float m_missileAcceleration;
        [SerializeField]
        private float m_missileFlightJitter;
        [SerializeField]
        private float m_missileSameModuleDamageMultiplier;

        public float missileExplosionRadius { get { return m_missileExplosionRadius; } set { m_missileExplosionRadius = value;} }
        public int missileCount { get { return m_missileCount; } set { m_missileCount = value; } }

        public float missileExplosionForce { get { return m_missileExplosionForce; } set { m_missileExplosionForce = value; } }


        public float missileLifetime { get { return m_missileLifetime; } set { m_missileLifetime = value; } }
        public float missileSpeed { get { return m_missileSpeed; } set { m_missileSpeed = value; } }
        public float missileAcceleration { get { return m_missileAcceleration; } set { m_missileAcceleration = value; } }
        public float missileFlightJitter { get { return m_missileFlightJitter; } set { m_missileFlightJitter = value; } }

		protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {

			BehaviourSingleton<AudioManager>.Instance.Play (AudioManager.Channel.SoundEffectsShoot, m_shootSounds, 0);
            // With a missile count of zero, the sound still plays and the cooldown still resets,
            // but no missile or recoil is produced.
            for (int n = 0; n < m_missileCount; n++)
            {
                float angDif = 0;
                switch (m_shootType)
                {
                    case ShootTypes.Random:
                        angDif = UnityEngine.Random.Range(-180f, 180f);
                        break;
                    case ShootTypes.Straight:
                        // A uniform offset from minus to plus m_shootSpread, unlike the base gun's
                        // spread, which is weighted toward zero.
                        angDif = UnityEngine.Random.Range(-m_shootSpread, m_shootSpread);
                        break;
                }

                Quaternion spreadRotation = Quaternion.Euler(0, 0, angDif);

                Vector3 direction = (enemy.transform.position - Transform.position);
                direction = spreadRotation * direction.normalized;
                Vector3 dir = direction.normalized;
                Vector3 recoilForce = -dir.normalized * m_recoilForce;
                Vector3 recoilPush = -dir.normalized * m_recoilPush;

                // Recoil is applied once per missile, so a larger salvo pushes the own ship
                // harder.
                m_ship.Impact(recoilForce, recoilPush, Transform.position);

                ShipBuilding.Projectiles.Missile missile = SpawnProjectile(enemy);

                missile.transform.position = Transform.position;

                // Launches at the start speed along the offset direction; m_missileSpeed and
                // m_missileAcceleration are handed to the missile in SpawnProjectile.
                missile.GetComponent<Rigidbody2D>().velocity = dir * m_missileStartSpeed;

            }
            m_timeToNextAttack = randomizedAttackTime;
        }

        /// <summary>
        /// Returns a missile taken from the cache with this launcher's side, target, timing, flight
        /// and explosion settings copied in; the caller places it and sets its velocity.
        /// </summary>
        protected virtual ShipBuilding.Projectiles.Missile SpawnProjectile(Ship enemy)
        {
            ShipBuilding.Projectiles.Missile missile = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_missilePrefab) as ShipBuilding.Projectiles.Missile;
            missile.SetSide(m_side);
            missile.SetTarget(enemy);
            missile.lifetime = m_missileLifetime;
            missile.aliveTime = m_missileLifetime;
            missile.speed = m_missileSpeed;
            missile.acceleration = m_missileAcceleration;
            missile.flightJitter = m_missileFlightJitter;
            missile.damage = m_dmg;
            missile.explosionRadius = m_missileExplosionRadius;
            missile.explosionForce = m_missileExplosionForce;
            missile.explosionPush = m_missileExplosionPush;
			missile.sameModuleDamageMultiplier = m_missileSameModuleDamageMultiplier;
            missile.owner = this;
            return missile;
        }

    }

}

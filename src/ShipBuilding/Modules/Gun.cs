/*
 * Gives a ship module a cooldown-driven weapon that fires an instant raycast shot at the first
 * enemy it finds inside its cone and range. Each module update goes through ModuleUpdate, which
 * picks normal or burst timing and calls TryToFire; TryToFire ticks the cooldown, scans the enemy
 * list and hands a target to the virtual Shoot. Shoot resolves the hit, applies damage, recoil and
 * impact, and resets the cooldown through randomizedAttackTime. Subclasses override Shoot and
 * ModuleUpdate to fire other kinds of weapon on the same targeting and timing.
 */
using System.Collections.Generic;
using UnityEngine;
using ShipBuilding;
using System;
using ShipBuilding.Projectiles;
using Audio;

namespace ShipBuilding.Modules
{
	public class Gun : Module 
    {
        public enum FireMode
        {
            Normal = 0,
            Burst = 1
        }

        #region Private variables

        /// <summary>
        /// The serialized fields are the gun's tuning; the public properties below expose most of
        /// them so other code can read or change them at runtime.
        /// </summary>
        [SerializeField]
        protected List<AudioClip> m_shootSounds = new List<AudioClip>();
        [SerializeField]
        protected FireMode m_fireMode;
        [SerializeField]
        protected float m_burstDelay;
        [SerializeField]
        protected float m_dmg;
        [SerializeField]
        protected float m_attackSpeed;
        [SerializeField]
        protected float m_fireCone;
        [SerializeField]
        protected float m_shootSpread;
        [SerializeField]
        protected float m_range;
        [SerializeField]
        protected float m_randomMultiplier = 0.1f;
        [SerializeField]
        protected ProjectileEffect m_projectilePrefab;
        [SerializeField]
        protected float m_impactForce;
        [SerializeField]
        protected float m_impactPush;
        [SerializeField]
        protected float m_recoilForce;
        [SerializeField]
        protected float m_recoilPush;
        [SerializeField]
        private int m_burstFireCount;
        [SerializeField]
        private float m_shootRandomPitch = 0.05f;
        
        /// <summary>
        /// Counts down in TryToFire; a shot is possible once it reaches zero or below.
        /// </summary>
        protected float m_timeToNextAttack = 0;
        /// <summary>
        /// Counts down only between bursts; when it runs out, a new burst starts and it is refilled
        /// with m_burstDelay.
        /// </summary>
        protected float m_timeToBurst = 0;
        
        /// <summary>
        /// Updated only when the cooldown has elapsed and an enemy is checked, so between shots it
        /// keeps the last result.
        /// </summary>
        private bool _inRange = false;
        private bool _burstFiring = false;
        private int _burstFires = 0;
        #endregion
        #region Getters
        public bool inRange { get { return _inRange; } }
        public float range { get { return m_range;} set {
                m_range = value;
            } }
        public float damage { get { return m_dmg;} set {m_dmg = value;} }
        public float attackSpeed { get { return m_attackSpeed;} set {m_attackSpeed = value;} }
        public float fireCone { get { return m_fireCone;} set {m_fireCone = value;} }
        public float shootSpread { get { return m_shootSpread;} set {m_shootSpread = value;} }
        
        /// <summary>
        /// Cooldown of attackSpeed plus or minus up to randomMultiplier of itself, since the two
        /// random terms each span 0 to 1; with speed 2 and multiplier 0.1 the result lies between
        /// 1.8 and 2.2.
        /// </summary>
        protected float randomizedAttackTime { 
            get { return m_attackSpeed + m_attackSpeed * m_randomMultiplier * UnityEngine.Random.value - m_attackSpeed * m_randomMultiplier * UnityEngine.Random.value; }
        }
        public float recoilPush { get { return m_recoilPush;} set {m_recoilPush = value;} }
        public float recoilForce { get { return m_recoilForce;} set {m_recoilForce = value;} }
        public float impactPush { get { return m_impactPush;} set {m_impactPush = value;} }
        public float impactForce { get { return m_impactForce;} set {m_impactForce = value;} }
        public FireMode fireMode { get { return m_fireMode ;}}
        public float burstDelay { get { return m_burstDelay; } }
        public int burstFireCount { get { return m_burstFireCount; } }

        #endregion
        #region Methods

        public override void StartBattle(List<Ship> enemies) {
			base.StartBattle ( enemies );

			// Same spread as randomizedAttackTime, so guns on a ship do not all fire on the same
			// frame at battle start.
			m_timeToNextAttack = m_attackSpeed + m_attackSpeed * m_randomMultiplier * UnityEngine.Random.value - m_attackSpeed * m_randomMultiplier * UnityEngine.Random.value;

        }

		protected override void ModuleUpdate ()
		{
            base.ModuleUpdate ();
            if (m_isEnabled)
            {
                switch(m_fireMode)
                {
                    case FireMode.Normal:
                        {
                            TryToFire();
                        }
                        break;
                    case FireMode.Burst:
                        {
                            // During a burst, each update tries to fire until m_burstFireCount
                            // shots have gone off; the update after the last shot ends the burst.
                            // Because TryToFire is only called here, the cooldown between burst
                            // shots only ticks while a burst is active.
                            if (_burstFiring)
                            {
                                if (_burstFires < m_burstFireCount)
                                {
                                    if (TryToFire())
                                        _burstFires++;
                                }
                                else
                                {
                                    _burstFires = 0;
                                    _burstFiring = false;
                                }
                            }
                            else
                            {
                                m_timeToBurst -= Time.deltaTime;
                                if (m_timeToBurst <= 0)
                                {
                                    m_timeToBurst = m_burstDelay;
                                    _burstFiring = true;
                                }
                            }

                        }
                        break;
                }
                
            }
        }

        /// <summary>
        /// Returns true only when a shot was fired. If the cooldown has elapsed but no enemy is in
        /// cone and range, the timer stays at or below zero, so the gun fires at the first update
        /// that finds one.
        /// </summary>
        private bool TryToFire()
        {
            m_timeToNextAttack -= Time.deltaTime;
            if (m_timeToNextAttack <= 0)
            {
                for (int i = 0; i < m_enemies.Count; i++)
                {
					if (m_enemies [i] != null) {
						Vector2 forward = Transform.up;
						Vector2 toOther = m_enemies [i].transform.position - Transform.position;
						float distance = toOther.magnitude;
						// Signed angle in radians from the gun's forward (its up axis) to the
						// target, from the 2D cross and dot products; a target directly to the
						// right of an upward-facing gun gives -90 degrees.
						float relativeAngle = Mathf.Atan2 (forward.x * toOther.y - toOther.x * forward.y, forward.x * toOther.x + forward.y * toOther.y) % (2 * Mathf.PI);
						relativeAngle = relativeAngle * 180 / Mathf.PI;	
						var toOtherFull = m_enemies [i].transform.position - Transform.position;
						// World-space angle of the target measured from the x axis, passed on to
						// Shoot beside the relative angle.
						float absoluteAngle = Mathf.Atan2 (toOtherFull.y, toOtherFull.x) * 180 / Mathf.PI;

						// fireCone is a half-angle: a cone of 30 accepts targets up to 30 degrees
						// either side of forward.
						_inRange = m_fireCone >= Mathf.Abs (relativeAngle) && distance <= m_range; 
						if (_inRange) {
							Shoot (relativeAngle, absoluteAngle, m_enemies [i]);
							return true;
						}
					}
                }
            }
            return false;
        }

        protected virtual void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
		{
			BehaviourSingleton<AudioManager>.Instance.Play (AudioManager.Channel.SoundEffectsShoot, m_shootSounds, UnityEngine.Random.Range(-m_shootRandomPitch, m_shootRandomPitch));
            // Difference of two random spreads gives an offset in the range from minus to plus
            // m_shootSpread, weighted toward zero.
            float spreadAngle = UnityEngine.Random.value *m_shootSpread - UnityEngine.Random.value * m_shootSpread;

            Vector3 direction = (enemy.transform.position - Transform.position).normalized;
            direction = Quaternion.Euler(0,0,spreadAngle) * direction;
			LayerMask mask = enemy.LayerMask;
			// The ray also hits the layers two above the enemy's layers.
			mask |= enemy.LayerMask<<2;
            RaycastHit2D hit = Physics2D.Raycast(Transform.position, direction, m_range, mask);
            
            Vector3 recoilForce = -direction.normalized * m_recoilForce;
            Vector3 recoilPush = -direction.normalized * m_recoilPush;

            // Recoil pushes this gun's own ship opposite to the shot direction, whether or not the
            // shot hits.
            m_ship.Impact(recoilForce, recoilPush, Transform.position);
            if (hit.collider != null)
            {
                NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, Transform.position, hit.point);

                Ship ship = hit.collider.gameObject.GetComponent<Ship>();

                // A hit on a ship of this gun's own side shows the projectile effect but deals no
                // damage.
                if (ship != null)
                {
                    // Hit a ship
                    if (ship.Side != m_side)
                    {
                        // Enemy ship
                        float distance = (hit.point - (Vector2)Transform.position).magnitude;
						IntVector2 position = ship.GetCellPos(direction, hit.point, distance);

						BehaviourSingleton<BattleManager>.Instance.LastDamageDone(this);
						ship.DealDamageAt(m_dmg, position, false);
                        Vector3 force = direction.normalized * m_impactForce;
                        Vector3 push = direction.normalized * m_impactPush;
                        ship.Impact(force, push, hit.point);
                    }
				} else {
					EnergyShield shield = hit.collider.GetComponent<EnergyShield> ();
					if (shield != null && shield.side != m_side) {
						shield.FlashPosition(hit.point);
						shield.TakeDamage (m_dmg, false);
					}
					Scrap scrap = hit.collider.GetComponent<Scrap> ();
					if (scrap != null && scrap.side != m_side) {
						scrap.TakeDamage (m_dmg);
					}
				}

            }
            else
            {
				// On a miss the effect travels the full range along the spread direction and is
				// flagged as not having hit anything.
				ProjectileEffect effectProjectile = NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, Transform.position, Transform.position + direction * m_range);

				if (effectProjectile != null) {
					effectProjectile.hitSomething = false;
				}
            }
            // The cooldown is reset after every shot, hit or miss.
            m_timeToNextAttack = randomizedAttackTime;
        }
        #endregion

    }
}

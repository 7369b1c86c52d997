/*
 * Turns the gun into a beam weapon that fires for a duration instead of a single shot. Shoot only
 * starts a beam: it picks a target cell or scrap piece to track, or on a miss a short sweeping
 * beam. While the beam is active ModuleUpdate skips the base targeting, so the cooldown set in
 * Shoot only begins to tick once the beam ends. UpdateShootingCycle then re-aims, raycasts, deals
 * damage scaled by frame time, and keeps the beam effect and looping sound alive until the
 * duration runs out.
 */
using UnityEngine;
using ShipBuilding;
using System;
using ShipBuilding.Projectiles;
using Audio;

namespace ShipBuilding.Modules
{
	public class Laser:Gun {

        [SerializeField]
        private float m_maxShootDuration = 3;
        [SerializeField]
        private bool m_isIncremental = false;
        [SerializeField]
        private AudioClip m_shootLoopSound;
        [SerializeField]
        private AudioClip m_shootStopSound;

        /// <summary>
        /// Looping beam sound; it is started once per beam and cleared whenever it is stopped.
        /// </summary>
        private AudioSource m_audioSource = null;
        private float m_shootDuration = 0;
        private bool m_shooting = false;
        /// <summary>
        /// Current beam direction, re-aimed every frame in UpdateShootingCycle.
        /// </summary>
        private Vector3 m_shootVector;
        private float m_angleRandom;
        /// <summary>
        /// Cell or scrap transform the beam follows; null means the first ray missed, or tracking
        /// has ended.
        /// </summary>
        private Transform m_transformToTrack;
        /// <summary>
        /// z rotation of the gun last frame, used to turn a missed beam along with the ship.
        /// </summary>
        private float m_missAngle;
        private LaserEffect m_beam;

        [SerializeField]
		private LaserEffect m_beamPrefab;
		[SerializeField]
		private AnimationCurve m_incrementCurve;

		private Ship m_enemy;

        public float duration
        {
            get { return m_maxShootDuration; }
            set { m_maxShootDuration = value; } 
        }

		protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {
			BehaviourSingleton<AudioManager>.Instance.Play (AudioManager.Channel.SoundEffectsLaser, m_shootSounds, 0);

            m_shooting = true;
            m_shootDuration = m_maxShootDuration;
            m_enemy = enemy;
			m_timeToNextAttack = randomizedAttackTime;
            // Spread offset in the range from minus to plus m_shootSpread, weighted toward zero,
            // applied only to the first aim.
            m_angleRandom = UnityEngine.Random.value * m_shootSpread - UnityEngine.Random.value * m_shootSpread;

            m_shootVector = (enemy.transform.position - Transform.position).normalized;
            m_shootVector = Quaternion.Euler(0, 0, m_angleRandom) * m_shootVector;
            RaycastHit2D hit = Physics2D.Raycast(Transform.position, m_shootVector, m_range, enemy.LayerMask);

            if (hit.collider != null)
            {
                Ship ship = hit.collider.gameObject.GetComponent<Ship>();

                if (ship != null)
                {
                    if (ship.Side != m_side)
                    {
                        float distance = (hit.point - (Vector2)Transform.position).magnitude;
						IntVector2 position = ship.GetCellPos(m_shootVector, hit.point, distance);

                        // Tracks the exact cell that was hit so the beam follows it as both ships
                        // move.
                        m_transformToTrack = ship.GetCell(position).transform;

                        Debug.DrawLine(Transform.position, m_transformToTrack.position, Color.cyan, 0.1f);
                    }
                } else {
					Scrap scrap = hit.collider.gameObject.GetComponent<Scrap>();
					if (scrap != null && scrap.side != m_side) {
						m_transformToTrack = scrap.transform;
					}
				}
            }
            else
            {
				m_missAngle = Transform.eulerAngles.z;
				// A miss gives only a short 0.3 second beam that sweeps with the gun.
				m_shootDuration = 0.3f;
            }
        }

        private void UpdateShootingCycle()
        {
            // If the module is disabled mid-beam, only the loop sound is stopped; the beam state
            // is kept and resumes on the next enabled update.
            if (m_shooting && m_isEnabled)
            {
                if(m_beam == null)
                {
                    m_beam = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_beamPrefab, Transform.position) as LaserEffect;
                }

                if (m_transformToTrack != null)
                {
                    //Get angle
                    var forward = Transform.up;

                    var toOther = m_transformToTrack.position - Transform.position;
                    float angle = Mathf.Atan2(forward.x * toOther.y - toOther.x * forward.y, forward.x * toOther.x + forward.y * toOther.y) % (2*Mathf.PI);
                    float angleDegrees = Mathf.Abs(angle) * 180 / Mathf.PI;

                    // The beam may follow the target up to twice the cone; beyond that, duration
                    // is zeroed so the beam ends this frame.
                    if (angleDegrees > m_fireCone * 2)
                    {
                        // Missed target, angle larger than the cone
                        m_shootDuration = 0;
                    }
                    else
                    {
                        // Clamp angle to cone value
                        angle = Mathf.Clamp(angle, -m_fireCone * Mathf.Deg2Rad, m_fireCone * Mathf.Deg2Rad);
                        // The beam never points outside the cone: with a cone of 30, a target at
                        // 45 degrees is aimed at as if it were at 30.
                        m_shootVector = (Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg) * Transform.up);
                    }
                    
                }
                else
                {
                    // Rotates the beam by the change in the gun's z rotation since last frame, so
                    // an untracked beam sweeps with the ship.
                    m_shootVector = Quaternion.Euler(0, 0, Transform.eulerAngles.z - m_missAngle) * m_shootVector;
                    m_missAngle = Transform.eulerAngles.z;
                }

                // The ray reaches twice the gun's range, so a tracked target can drift out beyond
                // range and still be hit.
                RaycastHit2D hit = Physics2D.Raycast(Transform.position, m_shootVector, m_range * 2, m_enemy.LayerMask);

                bool hitSomething = false;
                // A zero duration, as set when the target leaves the cone, deals no damage on the
                // beam's final frame.
                if (hit.collider != null && m_shootDuration > 0)
                {
                    Ship ship = hit.collider.gameObject.GetComponent<Ship>();
                    if (ship != null)
                    {
                        // Hit a ship
                        if (ship.Side != m_side)
                        {
                            // Hit an enemy
                            Debug.DrawLine(Transform.position, hit.point, Color.cyan, 0.1f);

                            float distance = (hit.point - (Vector2)Transform.position).magnitude;
							IntVector2 position = ship.GetCellPos(m_shootVector, hit.point, distance);

                            hitSomething = true;

                            float damage = m_dmg;
                            if (m_isIncremental)
                            {
                                // Fraction of the beam already spent: with a 3 second maximum and
                                // 1.5 seconds left this is 0.5, and damage is scaled by the curve
                                // at 0.5.
                                float percent = 1f - (m_shootDuration / m_maxShootDuration);
                                damage *= m_incrementCurve.Evaluate(percent);
                            }

							BehaviourSingleton<BattleManager>.Instance.LastDamageDone(this);
							// Damage is multiplied by frame time, so m_dmg, after any curve
							// scaling, acts as damage per second.
							ship.DealDamageAt(damage * Time.deltaTime, position, true, m_dmg, true);

                            Vector3 force = m_shootVector.normalized * impactForce;
                            Vector3 push = m_shootVector.normalized * impactPush;
                            ship.Impact(force, push, hit.point);
                        }

                    } else
					{
						Scrap scrap = hit.collider.gameObject.GetComponent<Scrap> ();
						if (scrap != null && scrap.side != m_side) {	
							hitSomething = true;

							float damage = m_dmg;
							if (m_isIncremental)
							{
								float percent = 1f - (m_shootDuration / m_maxShootDuration);
								damage *= m_incrementCurve.Evaluate(percent);
							}
							scrap.TakeDamage(damage * Time.deltaTime);
						}
					}
                }
                
                if (m_beam)
                {
                    m_beam.ResetLifetime();
					if (hitSomething)
					{
						m_beam.SetPoints(Transform.position, hit.point);
					}
					else
					{
						// Endpoint is ten ranges from the gun along the direction, so the beam end
						// reaches far past any target.
						m_beam.SetPoints(Transform.position, Transform.position + m_shootVector * m_range * 10);
					}
				}

                if (m_audioSource == null)
                {
                    m_audioSource = BehaviourSingleton<AudioManager>.Instance.Play (AudioManager.Channel.SoundEffectsLaser, m_shootLoopSound, 0);
                    if (m_audioSource) m_audioSource.loop = true;
                }

                m_shootDuration -= Time.deltaTime;
                if (m_shootDuration <= 0)
                {
                    // Finish firing, reset
                    m_shooting = false;
					m_transformToTrack = null;

					if (m_beam)
					{
						// Ends the beam effect's lifetime and drops the reference, so the next
						// beam spawns a fresh effect.
						m_beam.SetLifetime(-1);
						m_beam = null;
					}
					if (m_audioSource) 
					{
						BehaviourSingleton<AudioManager>.Instance.Play (AudioManager.Channel.SoundEffectsLaser, m_shootStopSound, 0);
						m_audioSource.Stop();
						m_audioSource = null;
					}
                }
            }
            else
            {
                if (m_audioSource && m_audioSource.isPlaying) { m_audioSource.Stop(); m_audioSource = null; }
            }
        }

		/// <summary>
		/// The base update, and so targeting and the cooldown, only runs between beams; the
		/// shooting cycle runs every update.
		/// </summary>
		protected override void ModuleUpdate ()
		{
            if (!m_shooting)
            {
                base.ModuleUpdate();
            }

            UpdateShootingCycle();
        }

		protected override void ShipOutOfBattle ()
		{
			if (m_audioSource && m_audioSource.isPlaying) m_audioSource.Stop();
		}

        void OnDestroy()
        {
			if (m_audioSource) m_audioSource.Stop();
        }

    }

}

/*
 * A defensive module that shoots down enemy missiles, torpedoes and mines near it. Each
 * ModuleUpdate, which only runs while the module is not temporarily offline, counts down a shot
 * timer. When the timer runs out, a circle cast on the Projectile layer picks one projectile
 * within the radius. An enemy one gets a chance roll that, on success, draws a beam and explodes
 * it. Checking an enemy projectile resets the timer whether or not the roll succeeds.
 */
using Assets.Scripts.Effects;
using Audio;
using ShipBuilding.Modules;
using ShipBuilding.Projectiles;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class PointDefense : Module
    {
        [SerializeField]
        private float m_shootDelay = 0.5f;

        [SerializeField]
        private float m_shootDownChanceMissile = 0.5f;

        [SerializeField]
        private float m_shootDownChanceTorpedo = 0.5f;

        [SerializeField]
        private float m_shootDownChanceMine = 0.5f;

        [SerializeField]
        private float m_radius = 20f;

        /// <summary>
        /// Counts down to the next check; below zero the module is ready.
        /// </summary>
        private float m_shootTimer;

        [SerializeField]
        private LaserEffect m_beamPrefab;

        [SerializeField]
        private AudioClip m_beamSound;

        public float ShootDelay { get { return m_shootDelay; } set { m_shootDelay = value; } }
        public float ShootDownChanceMissile { get { return m_shootDownChanceMissile; } set { m_shootDownChanceMissile = value; } }
        public float ShootDownChanceTorpedo { get { return m_shootDownChanceTorpedo; } set { m_shootDownChanceTorpedo = value; } }
        public float ShootDownChanceMine { get { return m_shootDownChanceMine; } set { m_shootDownChanceMine = value; } }
        public float Radius { get { return m_radius; } set { m_radius = value; } }

        /// <summary>
        /// Whether the last check found any projectile, only used for the gizmo color.
        /// </summary>
        private bool m_hit = false;

        /// <summary>
        /// Editor radius: red after a check that found something, blue after one that did not, gray
        /// while the timer is still running.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = m_hit ? Color.red : Color.blue;
            Gizmos.color = m_shootTimer < 0 ? Gizmos.color : Color.gray;
            Gizmos.DrawWireSphere(Transform.position, m_radius);
        }

        protected override void ModuleUpdate()
        {
            base.ModuleUpdate();
            m_shootTimer -= Time.deltaTime;

            if (m_shootTimer < 0)
            {
                LayerMask layerMask = LayerMask.GetMask("Projectile");
                m_hit = false;

                // The short upward cast serves as an area test; only the single collider it
                // reports is considered, even if several projectiles are in range.
                RaycastHit2D rayCast = Physics2D.CircleCast(Transform.position, m_radius, Vector2.up, 0.1f, layerMask);
                if (rayCast)
                {
                    m_hit = true;
                    Collider2D collider = rayCast.collider;
                    if (collider)
                    {
                        ShipBuilding.Projectiles.Missile missile = collider.gameObject.GetComponent<ShipBuilding.Projectiles.Missile>();
                        // An own-side missile, or a collider that is none of the three kinds,
                        // leaves the timer below zero, so the check repeats on the next frame.
                        if (missile && missile.side != m_side)
                        {
                            // E.g. with a chance of 0.5, about half of the checked missiles are
                            // destroyed; a failed roll still costs a full delay.
                            if (Random.value < m_shootDownChanceMissile)
                            {
                                Debug.DrawLine(Transform.position, missile.transform.position, Color.blue, 1);
                                ShootBeam(Transform.position, missile.transform.position);
                                missile.Explode();
                            }
                            m_shootTimer = m_shootDelay;
                            // Returns so a missile is never also tested as a torpedo or mine.
                            return;
                        }

                        Torpedo torpedo = collider.gameObject.GetComponent<Torpedo>();
                        if (torpedo && torpedo.side != m_side)
                        {
                            if (Random.value < m_shootDownChanceTorpedo)
                            {
                                Debug.DrawLine(Transform.position, torpedo.transform.position, Color.blue, 1);
                                ShootBeam(Transform.position, torpedo.transform.position);
                                torpedo.Explode();
                            }
                            m_shootTimer = m_shootDelay;
                        }

                        Mine mine = collider.gameObject.GetComponent<Mine>();
                        if (mine && mine.side != m_side)
                        {
                            if (Random.value < m_shootDownChanceMine)
                            {
                                Debug.DrawLine(Transform.position, mine.transform.position, Color.blue, 1);
                                ShootBeam(Transform.position, mine.transform.position);
                                mine.Explode();
                            }
                            m_shootTimer = m_shootDelay;
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Plays the beam sound with a random value from -0.1 to 0.1 passed to the audio manager
        /// and spawns the beam at the module; the points are set only if the spawned effect is a
        /// LaserEffect.
        /// </summary>
        private void ShootBeam(Vector3 start, Vector3 end)
        {
            BehaviourSingleton<AudioManager>.Instance.Play(AudioManager.Channel.SoundEffectsLaser, m_beamSound, Random.Range(-0.1f, 0.1f));
            LaserEffect effect = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_beamPrefab, Transform.position) as LaserEffect;
            if (effect != null)
                effect.SetPoints(start, end);
        }
    }
}

/*
 * A gun whose shot is an instant ray that pierces everything along its path, losing strength after
 * each target. Shoot applies recoil, gathers the colliders on the enemy's layers within range and
 * walks them in distance order with one damage value that armor and the drop-off factor shrink
 * step by step. On an enemy ship it finds where the ray leaves the hull and damages the modules on
 * the cell line between entry and exit, nearest first. Shields and scrap also absorb part of it.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Effects;
using Audio;
using UnityEngine;
using ShipBuilding;

namespace ShipBuilding.Modules
{
    public class PiercingBallistic : Gun
    {
        /// <summary>
        /// Factor applied to the remaining damage after each target; with the default of 0, only
        /// the first module on a ship takes damage.
        /// </summary>
        [SerializeField]
        [Tooltip("damage multiplier")]
        private float m_damageDropOff = 0;

        public float damageDropOff { get { return m_damageDropOff; } set { m_damageDropOff = value; } }

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {
            BehaviourSingleton<AudioManager>.Instance.Play(AudioManager.Channel.SoundEffectsShoot, m_shootSounds);

            // Spread is the difference of two uniform draws, so with a spread of 5 the angle lies
            // between -5 and 5 degrees and clusters around 0.
            float randomSpread = Random.value * m_shootSpread - Random.value * m_shootSpread;
            Vector3 dir = (enemy.transform.position - Transform.position).normalized;
            dir = Quaternion.Euler(0, 0, randomSpread) * dir;

            // Hits the enemy's layers and also the layers two bits higher.
            LayerMask mask = enemy.LayerMask;
            mask |= (enemy.LayerMask << 2);

            var hits = Physics2D.RaycastAll(Transform.position, dir, m_range, mask);

            List<RaycastHit2D> sortedHits = hits.ToList();
            sortedHits.Sort(ArrayUtil.HitDistanceSort);

            Vector3 force = -dir.normalized * m_recoilForce;
            Vector3 push = -dir.normalized * m_recoilPush;
            m_ship.Impact(force, push, Transform.position);

            if (sortedHits.Count > 0)
            {
                // One damage value carries across all hits, so each target only gets what the
                // earlier ones left.
                float dmg = m_dmg;
                foreach (var hit in sortedHits)
                {
                    NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, Transform.position, hit.point);

                    Ship ship = hit.collider.gameObject.GetComponent<Ship>();

                    if (ship != null)
                    {
                        if (ship.Side == m_side)
                            continue;

                        Vector3 force1 = dir.normalized * impactForce;
                        Vector3 push1 = dir.normalized * impactPush;

                        ship.Impact(force1, push1, hit.point);

                        Debug.DrawLine(Transform.position, hit.point, Color.red, 0.5f);

                        IntVector2 localPoint = ship.GetCellPos(hit.point);
                        IntVector2 localPoint2 = new IntVector2();

                        // To find the exit cell, a second unmasked ray starts gridSize's length
                        // past the entry point and points back toward the gun; the first collider
                        // of this ship it meets marks the exit.
                        var hits2 = Physics2D.RaycastAll((Vector2)hit.point + (Vector2)dir * ship.gridSize.magnitude, -dir);

                        foreach (RaycastHit2D hit2 in hits2)
                        {
                            if (hit2.collider != null && hit2.collider.gameObject == ship.gameObject)
                            {
                                localPoint2 = ship.GetCellPos(hit2.point);
                                Debug.DrawLine(hit.point, hit2.point, Color.yellow, 0.5f);
                                break;
                            }
                        }

                        Vector2 cell1 = new Vector2(localPoint.x, localPoint.y);
                        Vector2 cell2 = new Vector2(localPoint2.x, localPoint2.y);

                        Debug.DrawLine(Transform.position, hit.point, Color.red, 0.5f);

                        // Modules between the entry and exit cells, ordered by DistanceSort so the
                        // one nearest the gun is hit first.
                        List<Module> modulesOnLine = ship.GetModulesOnLine(cell1, cell2);
                        modulesOnLine.Sort(DistanceSort);

                        foreach (Module mod in modulesOnLine)
                        {
                            if (mod)
                            {
                                BehaviourSingleton<BattleManager>.Instance.LastDamageDone(this);
                                ship.DealDamageToModule(mod, dmg);
                                // E.g. 100 damage, armor 20 and drop-off 0.5 leave 40 for the next
                                // module; once under 1, the remaining modules on this line are
                                // skipped.
                                dmg = Mathf.Max(0, dmg - mod.armor);
                                dmg *= m_damageDropOff;
                                if (dmg < 1)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        EnergyShield shield = hit.collider.GetComponent<EnergyShield>();

                        // Enemy shields take the current damage and then weaken the ray by their
                        // armor and the drop-off, like modules.
                        if(shield != null)
                        {
                            if(shield.side != m_side)
                            {
                                shield.FlashPosition(hit.point);
                                shield.TakeDamage(dmg);
                                dmg = Mathf.Max(0, dmg - shield.armor);
                                dmg *= m_damageDropOff;
                            }
                        }

                        Scrap scrap = hit.collider.GetComponent<Scrap>();

                        if (scrap != null)
                        {
                            if (scrap.side != m_side)
                            {
                                scrap.TakeDamage(dmg);
                                dmg *= m_damageDropOff;
                            }
                        }
                    }
                }
            }
            else
            {
                // On a miss, the effect flies to full range and is marked as not having hit
                // anything.
                ProjectileEffect projectile = NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, Transform.position, Transform.position + dir * m_range);
                if (projectile != null) projectile.hitSomething = false;
            }

            m_timeToNextAttack = randomizedAttackTime;
        }



        /// <summary>
        /// Compares squared distances to the gun and never returns 0, so equally distant modules
        /// end up in no fixed order.
        /// </summary>
        private int DistanceSort(Module x, Module y)
        {
            Vector3 pos = Transform.position;
            Vector3 pos1 = x.Transform.position;
            Vector3 pos2 = y.Transform.position;

            if ((pos - pos1).sqrMagnitude < (pos - pos2).sqrMagnitude)
                return -1;
            return 1;
        }
    }
}

/*
 * Fires m_shotCount separate hitscan rays per shot, each turned by a random angle off the line to
 * the enemy, and then sets a randomized cooldown. Each ray spawns a projectile visual to its hit
 * point, or to full range on a miss. Damage goes to the hit ship's cell, to a shield of the other
 * side, or to scrap of the other side.
 */
using UnityEngine;
using Assets.Scripts.Effects;

namespace ShipBuilding.Modules
{
    public class Shotgun : Gun
    {
        [SerializeField]
        private int m_shotCount;

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {
            BehaviourSingleton<Audio.AudioManager>.Instance.Play(Audio.AudioManager.Channel.SoundEffectsShoot, m_shootSounds);

            for (int i = 0; i < m_shotCount; i++)
            {
                // The difference of two uniform samples spans -m_shootSpread to +m_shootSpread and
                // clusters near zero: with spread 10, samples of 0.8 and 0.3 give 5 degrees.
                float spread = Random.value * m_shootSpread - Random.value * m_shootSpread;
                Vector3 directionToEnemy = (enemy.transform.position - Transform.position).normalized;
                directionToEnemy = Quaternion.Euler(0f, 0f, spread) * directionToEnemy;
                LayerMask mask = enemy.LayerMask;
                // The ray mask holds the enemy's layers plus the layers two bit positions above
                // them.
                mask |= (enemy.LayerMask << 2);
                RaycastHit2D hit = Physics2D.Raycast(Transform.position, directionToEnemy, m_range, mask);

                if (hit.collider != null)
                {
                    NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, Transform.position, hit.point);

                    Ship shipHit = hit.collider.gameObject.GetComponent<Ship>();
                    if (shipHit != null)
                    {
                        // A ray that reaches a ship on the gun's own side still stops there and
                        // still shows its projectile, but deals no damage.
                        if (shipHit.Side != m_side)
                        {
                            // The hit distance, direction and point are what GetCellPos uses to
                            // pick the grid cell that takes the damage.
                            float distance = (hit.point - (Vector2)Transform.position).magnitude;
                            IntVector2 gridPosition = shipHit.GetCellPos(directionToEnemy, hit.point, distance);
                            // The gun is reported to the battle manager before the damage is
                            // applied.
                            BehaviourSingleton<BattleManager>.Instance.LastDamageDone(this);
                            shipHit.DealDamageAt(m_dmg, gridPosition, false);
                        }
                    }
                    else
                    {
                        // if the shot hit a shield
                        EnergyShield shieldHit = hit.collider.GetComponent<EnergyShield>();
                        // A hit collider without a Ship is checked for both a shield and scrap,
                        // and each takes damage only if it belongs to the other side.
                        if (shieldHit != null && shieldHit.side != this.m_side)
                        {
                            shieldHit.FlashPosition(hit.point);
                            shieldHit.TakeDamage(m_dmg, false);
                        }

                        // if the shot hit a scrap
                        Scrap scrapHit = hit.collider.GetComponent<Scrap>();
                        if (scrapHit != null && scrapHit.side != m_side)
                        {
                            scrapHit.TakeDamage(m_dmg);
                        }
                    }
                }
                else
                {
                    // On a miss, the visual travels to full range and, if one was spawned, is
                    // flagged as having hit nothing.
                    ProjectileEffect effect = NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(m_projectilePrefab, Transform.position, Transform.position + directionToEnemy * m_range);
                    if (effect != null)
                        effect.hitSomething = false;
                }
            }

            // The cooldown varies around m_attackSpeed by up to m_attackSpeed × m_randomMultiplier
            // either way: with speed 2 and multiplier 0.5, it falls between 1 and 3.
            m_timeToNextAttack = m_attackSpeed + m_attackSpeed * m_randomMultiplier * Random.value - m_attackSpeed * m_randomMultiplier * Random.value;
        }
    }
}

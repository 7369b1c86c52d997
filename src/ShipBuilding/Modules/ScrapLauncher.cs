/*
 * A gun that throws a burst of physical scrap pieces at the enemy instead of a direct hit. Each
 * shot resets the attack timer, then spawns m_junkCount pieces from the projectile cache. Each
 * piece gets this side, a random sprite, a random spin and push, hit points and a lifetime.
 */
using System.Collections.Generic;
using UnityEngine;
using ShipBuilding.Modules;
using Assets.Scripts.Effects;

namespace ShipBuilding.Modules
{
    public class ScrapLauncher : Gun
    {
        [SerializeField]
        private int m_junkCount;
        [SerializeField]
        private Scrap m_scrapPrefab;
        [SerializeField]
        private float m_scrapHP;
        [SerializeField]
        private float m_scrapLifetime;
        /// <summary>
        /// Must hold at least one sprite, since each piece picks one by random index.
        /// </summary>
        [SerializeField]
        private List<Sprite> m_scrapSpriteList = new List<Sprite>();
        [SerializeField]
        private int m_scrapForceMin;
        [SerializeField]
        private int m_scrapForceMax;

        protected override void Shoot(float relativeAngle, float absoluteAngle, Ship enemy)
        {
            DebugWrapper.Log("SHOOTING CRAP!");
            m_timeToNextAttack = randomizedAttackTime;

            for (int i = 0; i < m_junkCount; i++)
            {
                // Each piece gets its own spread within plus or minus m_shootSpread degrees.
                float randomSpread = Random.value * m_shootSpread - Random.value * m_shootSpread;
                Vector3 dir = (enemy.transform.position - Transform.position).normalized;
                dir = Quaternion.Euler(0, 0, randomSpread) * dir;

                Scrap scrap = NonPersistentSingleton<ProjectileCache>.Instance.Spawn(m_scrapPrefab) as Scrap;

                scrap.transform.position = Transform.position;
                scrap.SetSide(m_side);
                scrap.SetLayer(m_side);
                scrap.SetSprite(m_scrapSpriteList[Random.Range(0, m_scrapSpriteList.Count)]);
                // The int overload excludes the max, so the angle is a whole degree from 0 to 358.
                // The flight direction is rotated by -angle while the sprite is rotated by +angle.
                float angle = Random.Range(0, 359);
                dir = Quaternion.Euler(0, 0, -angle) * dir;
                scrap.transform.eulerAngles = new Vector3(0, 0, angle);
                // The int overload of Random.Range excludes the maximum, so the force runs from
                // m_scrapForceMin to m_scrapForceMax minus one.
                scrap.AddForce(dir * Random.Range(m_scrapForceMin, m_scrapForceMax));
                scrap.SetHp(m_scrapHP);
                scrap.SetLifeTime(m_scrapLifetime);
            }
        }
    }
}

using ShipBuilding.Projectiles;
using UnityEngine;

namespace ShipBuilding
{
    /// <summary>
    /// Junk thrown by a scrap launcher. It drifts on its own side's layer, so the enemy's shots hit it instead of the
    /// ship behind it, until its hit points or its lifetime run out. It damages nothing itself.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class Scrap : Projectile
    {
        private float m_hp;

        public void SetLayer(int layer)
        {
            gameObject.layer = layer;
        }

        public void SetSprite(Sprite sprite)
        {
            GetComponent<SpriteRenderer>().sprite = sprite;
        }

        public void AddForce(Vector3 force)
        {
            GetComponent<Rigidbody2D>().AddForce(force);
        }

        public void SetHp(float hp)
        {
            m_hp = hp;
        }

        public void SetLifeTime(float time)
        {
            lifetime = time;
            aliveTime = time;
        }

        public void TakeDamage(float dmg)
        {
            m_hp -= dmg;
            if (m_hp <= 0f)
                gameObject.SetActive(false);
        }

        protected override void CheckHit()
        {
        }

        protected override void OnExpired()
        {
            gameObject.SetActive(false);
        }
    }
}

using UnityEngine;

namespace ShipBuilding.Projectiles
{
    /// <summary>
    /// A homing missile: it leaves the launcher at the launcher's start speed and accelerates towards its target
    /// (straight on when the target is gone) up to its top speed, wobbling by flightJitter.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class Missile : Projectile
    {
        private Ship m_target;
        private Rigidbody2D m_body;

        public float speed { get; set; }
        public float acceleration { get; set; }
        public float flightJitter { get; set; }
        public float explosionPush { get; set; }

        protected override float ExplosionPush
        {
            get { return explosionPush; }
        }

        public void SetTarget(Ship target)
        {
            m_target = target;
        }

        protected override void Awake()
        {
            base.Awake();
            m_body = GetComponent<Rigidbody2D>();
        }

        protected override void Update()
        {
            // The hit test reads the velocity the last physics step used, so steering comes after it.
            base.Update();
            if (gameObject.activeSelf)
                Steer();
        }

        private void Steer()
        {
            Vector2 velocity = m_body.velocity;
            Vector2 heading = velocity.sqrMagnitude > 0f ? velocity.normalized : (Vector2)transform.up;
            if (m_target != null)
                heading = ((Vector2)(m_target.transform.position - transform.position)).normalized;

            velocity += heading * acceleration * Time.deltaTime;
            velocity += Random.insideUnitCircle * flightJitter * Time.deltaTime;
            if (velocity.magnitude > speed)
                velocity = velocity.normalized * speed;
            m_body.velocity = velocity;

            if (velocity.sqrMagnitude > 0f)
                transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg - 90f);
        }
    }
}

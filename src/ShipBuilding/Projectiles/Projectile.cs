using System.Collections.Generic;
using ShipBuilding.Modules;
using UnityEngine;

namespace ShipBuilding.Projectiles
{
    /// <summary>
    /// A pooled projectile. ProjectileCache hands out an inactive instance, the launcher sets its values, and the
    /// projectile frees itself (goes inactive) when it explodes or its aliveTime runs out. Each frame it looks along
    /// its last move for the first enemy ship, shield or scrap: a shield or scrap takes its damage, a ship takes an
    /// explosion at the cell it struck. An explosion damages every enemy module with a cell within explosionRadius;
    /// each further cell of the same module in range adds damage times sameModuleDamageMultiplier.
    /// </summary>
    [RequireComponent(typeof(CircleCollider2D))]
    public class Projectile : MonoBehaviour
    {
        /// <summary>
        /// The layer that point defense scans.
        /// </summary>
        private const string ProjectileLayer = "Projectile";

        [SerializeField]
        private Effect m_explosionEffectPrefab;

        /// <summary>
        /// Radius of the projectile body for hit tests.
        /// </summary>
        [SerializeField]
        protected float m_hitRadius = 0.25f;

        protected int m_side;

        public int side
        {
            get { return m_side; }
        }

        /// <summary>
        /// The flight time the launcher gave.
        /// </summary>
        public float lifetime { get; set; }

        /// <summary>
        /// Seconds left before the projectile expires.
        /// </summary>
        public float aliveTime { get; set; }

        public float damage { get; set; }
        public float explosionRadius { get; set; }
        public float explosionForce { get; set; }
        public float sameModuleDamageMultiplier { get; set; }

        /// <summary>
        /// The module that launched it; damage is reported to the battle in its name.
        /// </summary>
        public Module owner { get; set; }

        protected virtual float HitRadius
        {
            get { return m_hitRadius; }
        }

        protected virtual float ExplosionPush
        {
            get { return 0f; }
        }

        public virtual void SetSide(int value)
        {
            m_side = value;
        }

        protected virtual void Awake()
        {
            int layer = LayerMask.NameToLayer(ProjectileLayer);
            if (layer >= 0)
                gameObject.layer = layer;
        }

        /// <summary>
        /// A reused instance starts at rest; the launcher gives it its speed.
        /// </summary>
        protected virtual void OnEnable()
        {
            var body = GetComponent<Rigidbody2D>();
            if (body != null)
            {
                body.velocity = Vector2.zero;
                body.angularVelocity = 0f;
            }
        }

        protected virtual void Update()
        {
            aliveTime -= Time.deltaTime;
            if (aliveTime <= 0f)
            {
                OnExpired();
                return;
            }

            CheckHit();
        }

        protected virtual void OnExpired()
        {
            Explode();
        }

        /// <summary>
        /// The layers of the other side's ships (and its scrap) and of its shields.
        /// </summary>
        protected int EnemyMask
        {
            get
            {
                int enemy = m_side == BattleManager.FriendSide ? BattleManager.EnemySide : BattleManager.FriendSide;
                return (1 << enemy) | (1 << (enemy + 2));
            }
        }

        /// <summary>
        /// Sweeps the body over the move of the last frame (the physics step moved it by its velocity), or tests
        /// where it lies when it does not move.
        /// </summary>
        protected virtual void CheckHit()
        {
            var body = GetComponent<Rigidbody2D>();
            Vector2 velocity = body != null ? body.velocity : Vector2.zero;
            Vector2 position = transform.position;
            Vector2 move = velocity * Time.deltaTime;
            RaycastHit2D hit = Physics2D.CircleCast(position - move, HitRadius, move, move.magnitude, EnemyMask);
            if (hit)
                OnHit(hit, move);
        }

        private void OnHit(RaycastHit2D hit, Vector2 move)
        {
            Ship ship = hit.collider.GetComponent<Ship>();
            if (ship != null)
            {
                if (ship.Side != m_side)
                    Detonate(ImpactPoint(ship, hit, move));
                return;
            }

            EnergyShield shield = hit.collider.GetComponent<EnergyShield>();
            if (shield != null && shield.side != m_side)
            {
                shield.FlashPosition(hit.point);
                shield.TakeDamage(damage, true);
                Absorbed(hit.point);
                return;
            }

            Scrap scrap = hit.collider.GetComponent<Scrap>();
            if (scrap != null && scrap.side != m_side)
            {
                scrap.TakeDamage(damage);
                Absorbed(hit.point);
            }
        }

        /// <summary>
        /// A moving projectile explodes at the first cell along its path that the ship reports; one lying still (a mine,
        /// which the hull sets off from up to its explosion radius away) at the first such cell on its way to the centre.
        /// </summary>
        private Vector3 ImpactPoint(Ship ship, RaycastHit2D hit, Vector2 move)
        {
            if (move.sqrMagnitude < 1e-8f)
                move = ship.transform.position - transform.position;

            IntVector2 cellPosition = ship.GetCellPos(move.normalized, hit.point, hit.distance);
            ShipCell cell = ship.GetCell(cellPosition);
            return cell != null ? cell.transform.position : (Vector3)hit.point;
        }

        /// <summary>
        /// Explodes where it is now (also when point defense shoots it down).
        /// </summary>
        public void Explode()
        {
            Detonate(transform.position);
        }

        private void Detonate(Vector3 point)
        {
            ShowExplosion(point);
            DamageArea(point);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// A shield or scrap took the damage: only the blast is shown.
        /// </summary>
        private void Absorbed(Vector2 point)
        {
            ShowExplosion(point);
            gameObject.SetActive(false);
        }

        private void ShowExplosion(Vector3 point)
        {
            var effects = NonPersistentSingleton<EffectManager>.Instance;
            if (m_explosionEffectPrefab != null && effects != null)
                effects.SpawnExplosion(explosionRadius, m_explosionEffectPrefab, point);
        }

        private void DamageArea(Vector3 point)
        {
            foreach (var ship in FindObjectsOfType<Ship>())
            {
                if (ship.Side == m_side || !ship.isInBattle)
                    continue;

                var cellsInRange = new Dictionary<Module, int>();
                foreach (var cell in ship.GetComponentsInChildren<ShipCell>())
                {
                    var module = cell.GetModule();
                    if (module == null || module.health <= 0f)
                        continue;
                    if (((Vector2)(cell.transform.position - point)).magnitude > explosionRadius)
                        continue;
                    int count;
                    cellsInRange.TryGetValue(module, out count);
                    cellsInRange[module] = count + 1;
                }

                if (cellsInRange.Count == 0)
                    continue;

                var battleManager = BehaviourSingleton<BattleManager>.Instance;
                if (owner != null && battleManager != null)
                    battleManager.LastDamageDone(owner);

                foreach (var pair in cellsInRange)
                    ship.DealDamageToModule(pair.Key, damage * (1f + (pair.Value - 1) * sameModuleDamageMultiplier));

                Vector3 away = ship.transform.position - point;
                away.z = 0f;
                away.Normalize();
                ship.Impact(away * explosionForce, away * ExplosionPush, point);
            }
        }
    }
}

using UnityEngine;

namespace ShipBuilding
{
    /// <summary>
    /// The bubble of a shield module. While it is up, its collider (on layer side + 2, which the enemy's rays test)
    /// stops enemy shots and missiles, and its strength absorbs their damage less its armour. At zero strength it
    /// collapses until it has regenerated: regeneration starts regenDelay seconds after the last hit, runs at regenSpeed
    /// per second while powered, and gives back at most maxRegen in a battle.
    /// </summary>
    [RequireComponent(typeof(CircleCollider2D))]
    [RequireComponent(typeof(SpriteRenderer))]
    public class EnergyShield : MonoBehaviour
    {
        [SerializeField]
        private float m_idleAlpha = 0.25f;
        [SerializeField]
        private float m_hitFlash = 0.5f;
        /// <summary>
        /// Flash alpha lost per second.
        /// </summary>
        [SerializeField]
        private float m_flashFadeSpeed = 2f;

        private int m_side;
        private float m_absorb;
        private float m_maxRegen;
        private float m_regenSpeed;
        private float m_regenDelay;
        private int m_armor;

        private float m_strength;
        private float m_regenLeft;
        private float m_timeSinceHit;
        private bool m_inBattle;
        private bool m_active = true;
        private float m_flash;

        private CircleCollider2D m_collider;
        private SpriteRenderer m_renderer;

        /// <summary>
        /// Regeneration runs only while the module has power.
        /// </summary>
        public bool powered { get; set; } = true;

        /// <summary>
        /// Scales the damage of explosive hits (missiles, mines, torpedoes).
        /// </summary>
        public float ExplosiveDmgMultiplier { get; set; } = 1f;

        public int side
        {
            get { return m_side; }
        }

        /// <summary>
        /// Flat reduction of every hit; piercing shots lose it when they pass through.
        /// </summary>
        public int armor
        {
            get { return m_armor; }
        }

        private bool IsUp
        {
            get { return m_inBattle && m_active && m_strength > 0f; }
        }

        private void Awake()
        {
            m_collider = GetComponent<CircleCollider2D>();
            m_renderer = GetComponent<SpriteRenderer>();
            UpdateState();
        }

        public void SetSide(int value)
        {
            m_side = value;
            gameObject.layer = value + 2;
        }

        public void SetShieldStats(float absorb, float maxRegen, float regenSpeed, float regenDelay, int armor)
        {
            m_absorb = absorb;
            m_maxRegen = maxRegen;
            m_regenSpeed = regenSpeed;
            m_regenDelay = regenDelay;
            m_armor = armor;
            m_strength = absorb;
            m_regenLeft = maxRegen;
        }

        /// <summary>
        /// Full strength and a fresh regeneration budget; the bubble goes up if the module is active.
        /// </summary>
        public void StartBattle()
        {
            m_inBattle = true;
            m_strength = m_absorb;
            m_regenLeft = m_maxRegen;
            m_timeSinceHit = m_regenDelay;
            UpdateState();
        }

        /// <summary>
        /// Raises or drops the bubble as the module is enabled or disabled.
        /// </summary>
        public void ShieldActive(bool active)
        {
            m_active = active;
            UpdateState();
        }

        public void TakeDamage(float dmg, bool isExplosive = false)
        {
            if (!IsUp)
                return;

            var battleManager = BehaviourSingleton<BattleManager>.Instance;
            if (battleManager != null)
                dmg *= battleManager.DamageMultiplier;
            if (isExplosive)
                dmg *= ExplosiveDmgMultiplier;

            // A collapsed shield starts regenerating from zero, however hard the last hit was.
            m_strength = Mathf.Max(0f, m_strength - Mathf.Max(0f, dmg - m_armor));
            m_timeSinceHit = 0f;
            Flash(m_hitFlash);
            UpdateState();
        }

        /// <summary>
        /// Flashes the bubble for a hit at the given world point (the whole bubble: there is no art for the spot).
        /// </summary>
        public void FlashPosition(Vector2 position)
        {
            Flash(m_hitFlash);
        }

        /// <summary>
        /// Shows the bubble brighter by the amount, fading back over time.
        /// </summary>
        public void Flash(float amount)
        {
            m_flash = Mathf.Max(m_flash, amount);
            UpdateState();
        }

        private void Update()
        {
            if (m_inBattle && powered && m_regenLeft > 0f && m_strength < m_absorb)
            {
                m_timeSinceHit += Time.deltaTime;
                if (m_timeSinceHit >= m_regenDelay)
                {
                    float regen = Mathf.Min(m_regenSpeed * Time.deltaTime, m_regenLeft, m_absorb - m_strength);
                    m_strength += regen;
                    m_regenLeft -= regen;
                }
            }

            m_flash = Mathf.Max(0f, m_flash - m_flashFadeSpeed * Time.deltaTime);
            UpdateState();
        }

        private void UpdateState()
        {
            if (m_collider == null)
                return;

            bool up = IsUp;
            m_collider.enabled = up;
            var color = m_renderer.color;
            color.a = (up ? m_idleAlpha : 0f) + m_flash;
            m_renderer.color = color;
        }
    }
}

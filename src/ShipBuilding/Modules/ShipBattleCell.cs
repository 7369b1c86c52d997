/*
 * Draws one cell of a ship's grid during battle. The cell's sprite is tinted by the health
 * fraction of the module it holds, and a smoke effect can follow the cell once health is low.
 * Start decides once whether the cell is drawn at all and whether it may ever smoke. Update then
 * rebuilds the color every frame from health, from a flash timer that FlashDamage pushes to its
 * maximum, and from the ship's base alpha. isOffline only toggles a separate icon, and OnDestroy
 * winds down any smoke the cell still owns.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Effects;

namespace ShipBuilding.Modules
{
    public class ShipBattleCell : ShipCell
    {
        [SerializeField]
        private float m_constantDamageFlickerTime = 0.1f;
        [SerializeField]
        private float m_flashTime = 0.25f;
        /// <summary>
        /// While the flash timer stays near its maximum, this flips every
        /// m_constantDamageFlickerTime seconds, and while it is true alpha is forced to 0.5, which
        /// makes a cell under repeated damage flicker.
        /// </summary>
        private bool m_constantDamageFlash = true;
        [SerializeField]
        private List<Color> m_healthColors;
        [SerializeField]
        private Color m_destroyedColor;
        [SerializeField]
        private Color m_flashColor;

        private SpriteRenderer m_spriteRenderer;
        private float m_damageFlashTimer;
        /// <summary>
        /// Set in Start when the cell holds no module, and Update then skips the cell from that
        /// point on, even if a module appears later.
        /// </summary>
        private bool m_noModuleAtStart;
        private float m_constantDamageFlashTimer;

        [SerializeField]
        private float m_smokeHealthPercentage = 0.25f;
        [SerializeField]
        private float m_smokeChance = 0.05f;
        private ParticleEffect m_smoke;
        [SerializeField]
        private List<ParticleEffect> m_smokePrefabs;

        /// <summary>
        /// Rolled once in Start, so with m_smokeChance at 0.05 roughly one module cell in twenty
        /// can ever smoke.
        /// </summary>
        private bool m_canSmoke;
        
        private bool m_offline;

        [SerializeField]
        private SpriteRenderer m_offlineIconRenderer;
        
        private void Start()
        {
            m_spriteRenderer = GetComponent<SpriteRenderer>();

            // An empty cell is hidden and can never smoke.
            if (!m_module)
            {
                m_spriteRenderer.enabled = false;
                m_noModuleAtStart = true;
                m_canSmoke = false;
            }
            else
                m_canSmoke = Random.value < m_smokeChance;
        }

        private void OnDestroy()
        {
            if (m_smoke != null)
            {
                // A zero lifetime and a stopped particle system let the effect end rather than
                // keep playing where the destroyed cell was.
                m_smoke.SetLifetime(0f);
                m_smoke.GetComponent<ParticleSystem>().Stop();
                m_smoke = null;
            }
        }

        private void Update()
        {
            if (!m_noModuleAtStart)
            {
                float healthPercentage = 0f;
                // A module that has gone counts as zero health, which later selects
                // m_destroyedColor.
                if (m_module)
                    healthPercentage = m_module.health/m_module.maxHealth;
                else
                    healthPercentage = 0f;
                
                // Smoke is spawned at most once per cell while m_smoke is null, only below the
                // threshold: with 0.25, a module at 20 of 100 health qualifies if m_canSmoke was
                // rolled.
                if (healthPercentage < m_smokeHealthPercentage && m_smoke == null && m_canSmoke)
                {
                    int randomIndex = Random.Range(0, m_smokePrefabs.Count);
                    m_smoke = NonPersistentSingleton<EffectManager>.Instance.Spawn(m_smokePrefabs[randomIndex], transform.position) as ParticleEffect;
                }

                if (m_smoke)
                {
                    // The scale is re-rolled every frame, so the smoke's size jitters.
                    var scale = Random.Range(.05f, .2f);
                    m_smoke.transform.localScale = new Vector3(scale, scale, 1f);
                    m_smoke.transform.position = transform.position + new Vector3(0f, 0f, -1f);
                    // The lifetime is renewed to 5 seconds every frame, so the effect lasts while
                    // this cell keeps updating.
                    m_smoke.SetLifetime(5f);
                    
                    ParticleSystem ps = m_smoke.GetComponent<ParticleSystem>();
                    
                    // The particles freeze while the ship warps and resume afterwards.
                    if (m_ship.isWarping)
                        ps.Pause();
                    else
                    {
                        if (!ps.isPlaying)
                            ps.Play();
                    }
                }
                
                // The health fraction picks a color band: with 4 colors, 0.6 gives floor(2.4) = 2,
                // and full health gives 4, which is clamped to the last index, 3.
                int healthColorIndex = Mathf.Clamp(Mathf.FloorToInt(healthPercentage * m_healthColors.Count), 0, m_healthColors.Count - 1);
                Color newColor = m_healthColors[healthColorIndex];
                if (healthPercentage <= 0f)
                    newColor = m_destroyedColor;
                // This ratio is 1 right after FlashDamage and falls to 0 over m_flashTime seconds,
                // pulling the tint toward m_flashColor and adding to the ship's base alpha.
                float lerpPercentage = m_damageFlashTimer / m_flashTime;
                newColor = Color.Lerp(newColor, m_flashColor, lerpPercentage);
                newColor.a = m_ship.baseHealthAlpha + lerpPercentage;

                // With m_flashTime 0.25 this holds while the timer is at least 0.15, so a single
                // hit flickers for about 0.1 s, and a hit repeated each frame keeps it flickering.
                if (m_damageFlashTimer >= m_flashTime - .1f)
                {
                    m_constantDamageFlashTimer -= Time.deltaTime;
                    if (m_constantDamageFlashTimer < 0f)
                    {
                        m_constantDamageFlashTimer = m_constantDamageFlickerTime;
                        m_constantDamageFlash = !m_constantDamageFlash;
                    }

                    if (m_constantDamageFlash)
                        newColor.a = .5f;
                }

                m_spriteRenderer.color = newColor;
                m_damageFlashTimer -= Time.deltaTime;
                // The clamp keeps the timer within [0, m_flashTime], so the lerp ratio never goes
                // negative.
                m_damageFlashTimer = Mathf.Clamp(m_damageFlashTimer, 0f, m_flashTime);
            }
        }

        /// <summary>
        /// Restarts the flash at full strength, and Update fades it out.
        /// </summary>
        public void FlashDamage()
        {
            m_damageFlashTimer = m_flashTime;
        }
        
        public bool isOffline
        {
            get { return m_offline; }
            set
            {
                m_offline = value;
                UpdateOfflineGraphic();
            }
        }

        private void UpdateOfflineGraphic()
        {
            // The offline icon's GameObject follows the flag, so setting isOffline is the only
            // step needed to show or hide it.
            m_offlineIconRenderer.gameObject.SetActive(m_offline);
        }
    }
}

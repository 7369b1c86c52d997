/*
 * Shows how badly the main player's ship is hurt as two bars, each tweened with DOTween. The
 * yellow bar counts modules that fell below half health, and the red bar counts destroyed modules.
 * Each bar fills to its count divided by the ship's module count. The ship setter must run before
 * Init, which reads the module count and subscribes to both events; OnDestroy unsubscribes them.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class BattleHealthMeter : NonPersistentSingleton<BattleHealthMeter>
    {
        [SerializeField]
        private Image m_greenBar;
        [SerializeField]
        private Image m_redBar;
        [SerializeField]
        private Image m_yellowBar;
        [SerializeField]
        private float m_tweenDuration;
        [SerializeField]
        private Ease m_easeType = Ease.InOutQuad;

        private int m_brokenModuleCount = 0;
        private int m_damagedModuleCount = 0;
        private Ship m_ship;
        private int m_totalModules;

        public void Init()
        {
            // Uses m_ship, so the ship property has to be assigned first.
            m_totalModules = m_ship.moduleCount;
            EventManager.Attach<ModuleDestroyedEvent>(OnModuleDestroyed);
            EventManager.Attach<ModuleLostHalfHealth>(OnModuleDamaged);

            // Both bars start empty and only grow from here.
            m_redBar.fillAmount = 0;
            m_yellowBar.fillAmount = 0;
        }

        private void OnDestroy()
        {
            EventManager.Detach<ModuleDestroyedEvent>(OnModuleDestroyed);
            EventManager.Detach<ModuleLostHalfHealth>(OnModuleDamaged);
        }

        public Ship ship { set { m_ship = value; } }

        private void OnModuleDamaged(ModuleLostHalfHealth e)
        {
            // Only the main player's modules count, and only while health is below half of max.
            // For example, 4 damaged modules out of 20 fills the bar to 0.2.
            if (e.module.ship.IsMainPlayer && e.module.health < e.module.maxHealth * .5f)
            {
                m_damagedModuleCount += 1;
                // The cast to float is needed; integer division would give 0 until every module
                // had been counted.
                float fillAmount = (float)m_damagedModuleCount / m_totalModules;
                m_yellowBar.DOFillAmount(fillAmount, m_tweenDuration).SetEase(m_easeType).Play();
            }
        }

        private void OnModuleDestroyed(ModuleDestroyedEvent e)
        {
            if (e.module.ship.IsMainPlayer)
            {
                m_brokenModuleCount += 1;
                float fillAmount = (float)m_brokenModuleCount / m_totalModules;
                m_redBar.DOFillAmount(fillAmount, m_tweenDuration).SetEase(m_easeType).Play();
            }
        }
    }
}

/*
 * A module that drives an EnergyShield object. In Start it sizes the shield and passes on its
 * absorb, regeneration, armor and explosive settings; it also forwards its side. It keeps the
 * shield powered and active in step with its own enabled flag, synced when the battle starts and
 * again in ModuleUpdate whenever the flag changes, which only happens while the module is not
 * temporarily offline.
 */
using Assets.Scripts.Effects;
using ShipBuilding.Modules;
using System.Collections.Generic;
using UnityEngine;

namespace ShipBuilding.Modules
{
    public class ShieldModule : Module
    {
        [SerializeField]
        private EnergyShield m_shield;

        [SerializeField]
        private float m_radius;

        [SerializeField]
        private float m_absorbAmount;

        [SerializeField]
        private float m_maxRegen;

        [SerializeField]
        private float m_regenSpeed;

        [SerializeField]
        private float m_shieldPlacementFlash;

        [SerializeField]
        private float m_regenDelay;

        [SerializeField]
        private float m_explosiveDmgMultiplier = 1;

        [SerializeField]
        private int m_shieldArmor;

        /// <summary>
        /// Enabled state last passed to the shield, so ModuleUpdate only touches the shield on a
        /// change.
        /// </summary>
        private bool m_functional = true;

        private void Start()
        {
            // Multiplies the prefab scale once, e.g. scale 1 and radius 3 give 3; changing radius
            // afterwards does not resize the shield.
            m_shield.transform.localScale *= m_radius;

            m_shield.SetShieldStats(m_absorbAmount, m_maxRegen, m_regenSpeed, m_regenDelay, m_shieldArmor);

            m_shield.ExplosiveDmgMultiplier = m_explosiveDmgMultiplier;
        }

        public override void SetSide(int value)
        {
            base.SetSide(value);

            m_shield.SetSide(value);
        }

        public override void OnModulePlaced()
        {
            base.OnModulePlaced();

            // Undoes a horizontal mirror so the shield is never placed flipped, e.g. (-1, 1, 1)
            // becomes (1, 1, 1); z is always set to 1.
            if (Transform.localScale.x < 0)
                Transform.localScale = new Vector3(-Transform.localScale.x, Transform.localScale.y, 1);

            m_shield.Flash(m_shieldPlacementFlash);
        }

        protected override void ModuleUpdate()
        {
            base.ModuleUpdate();

            if (m_isEnabled != m_functional)
            {
                m_functional = m_isEnabled;
                m_shield.powered = m_isEnabled;
                m_shield.ShieldActive(m_isEnabled);
            }
        }

        public override void StartBattle(List<Ship> enemies)
        {
            base.StartBattle(enemies);
            m_functional = m_isEnabled;
            m_shield.powered = m_isEnabled;
            m_shield.ShieldActive(m_isEnabled);
            m_shield.StartBattle();
        }





        public float radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }
        public float absorbAmount
        {
            get { return m_absorbAmount; }
            set { m_absorbAmount = value; }
        }
        public float regen
        {
            get { return m_maxRegen; }
            set { m_maxRegen = value; }
        }
        public float regenSpeed
        {
            get { return m_regenSpeed; }
            set { m_regenSpeed = value; }
        }


        public EnergyShield shield
        {
            get { return m_shield; }
        }
    }
}

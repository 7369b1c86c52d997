/*
 * Base ship module: a destroyable grid part that holds its price, unlock and stat data, together
 * with the flag enums that describe module and cell kinds. While its ship is in battle, Update
 * counts down a temporary offline timer, runs the ModuleUpdate hook only once that timer is used
 * up, and tells the ship whenever the offline state flips; otherwise it calls ShipOutOfBattle.
 * TakeDamage applies the battle damage multiplier and armor and sends damage events. At zero
 * health it explodes the module, reports it to the ship and destroys it. Subclasses plug in
 * through the virtual hooks, StartBattle and SetSide.
 */
using Assets.Scripts.Effects;
using Assets.Scripts.UI;
using Audio;
using Newtonsoft.Json;
using ShipBuilding.Modules;
using System.Collections.Generic;
using DG.Tweening;
using UI;
using UnityEngine;

/// <summary>
/// Kinds of module and of the ship cells that take them, as bit flags: a cell may take several kinds (Internal with
/// Weapon or Engine makes a dual cell), and None marks a cell that is not hull.
/// </summary>
[System.Flags]
public enum ModuleTypes
{
    None = 0,
    Internal = 1,
    Weapon = 2, Engine = 4, Thruster = 8, Decoration = 16, Module = 32, Turret = 64, Defense = 128, Structure = 256, PowerPlant = 512
}

/// <summary>
/// Module categories as bit flags in three groups of three, which the module picker splits by: weapons (bits 0-2),
/// defense (bits 3-5) and utility (bits 6-8).
/// </summary>
[System.Flags]
public enum ModuleCategories
{
    None = 0,
    Ballistic = 1,
    Energy = 2,
    Missile = 4,
    Armor = 8,
    Shield = 16,
    System = 32,
    Engine = 64,
    Power = 128,
    Support = 256,
    Weapons = Ballistic | Energy | Missile,
    Defense = Armor | Shield | System,
    Utility = Engine | Power | Support,
    All = Weapons | Defense | Utility
}

/// <summary>
/// Rating labels for a module's weapon-versus-armor, weapon-versus-shield and defense-versus-weapon
/// stats; every member has an explicit value, so Unity's stored integers stay tied to the same
/// label if members are reordered or inserted.
/// </summary>
public enum ModuleStats
{
    Unknown = 0,
    Fast = 5,
    FastV = 6,
    Slow = 7,
    SlowV = 8,
    Weak = 16,
    WeakV = 15,
    Strong = 18,
    StrongV = 21,
    Accurate = 9,
    AccurateV = 10,
    NotAccurate = 11,
    NotAccurateV = 12,
    Expensive = 13,
    ExpensiveV = 14,
    Cheap = 17,
    CheapV = 24,
    Low = 20,
    VeryLow = 27,
    High = 22,
    VeryHigh = 23,
    Default = 25,
    Sharp = 26,
    Common = 28,
    Uncommon = 29,
    Rare = 30,
    Special = 31,
    Useless = 32,
    Average = 33,
    Good = 34,
    Excellent = 35,
    Perfect = 36
}

namespace ShipBuilding.Modules
{
    /// <summary>
    /// Needs a SpriteRenderer on its GameObject, since StartBattle and SetColor fetch one, and
    /// Awake must have run before Bounce, Flip, Unflip or Explode use the cached Transform.
    /// </summary>
    public class Module : DestroyableObject
    {
        /// <summary>
        /// One extra line of a module's description: a localization id and the value shown beside it.
        /// </summary>
        [System.Serializable]
        public class ModuleAddonDescription
        {
            public string DescriptionId;
            public string Value;
        }

        /// <summary>
        /// Where the module is offered: BlackMarket modules are bought in the black market.
        /// </summary>
        [field: SerializeField]
        public VisibilityType Visible { get; set; }

        /// <summary>
        /// The name of the module's modification (e.g. "Mk I"); empty for a plain module.
        /// </summary>
        [field: SerializeField]
        public string Modification { get; set; }

        /// <summary>
        /// The extra description lines of the modification; never null once the config is applied.
        /// </summary>
        [field: SerializeField]
        public List<ModuleAddonDescription> ModDescription { get; set; } = new List<ModuleAddonDescription>();

        /// <summary>
        /// Full health; StartBattle copies it into m_health, and TakeDamage compares against half
        /// of it for the one-time half-health event.
        /// </summary>
        [SerializeField]
        protected float m_maxHealth;

        /// <summary>
        /// Destruction blast size, passed with the cell's grid position to the ship's area damage;
        /// at zero or below, Explode does nothing at all.
        /// </summary>
        [SerializeField]
        private int m_explosionRadius;

        [SerializeField]
        private float m_explosionDamage;

        [SerializeField]
        private int m_requiredPlayerLevel;

        [SerializeField]
        private int m_techTreeIndex;

        /// <summary>
        /// Full price that GetSoftCost and GetHardCost measure an already-paid amount against.
        /// </summary>
        [SerializeField]
        private int m_cost;

        [SerializeField]
        private int m_hardCost;

        [SerializeField]
        [EnumFlags]
        private ModuleTypes m_type;

        [SerializeField]
        private ModuleCategories m_category;

        [SerializeField]
        private IntVector2 m_size;

        [SerializeField]
        private Sprite m_icon;

        [SerializeField]
        private ModuleGeneralStats m_durabilityStat = ModuleGeneralStats.Off;

        [SerializeField]
        private ModuleGeneralStats m_damageStat = ModuleGeneralStats.Off;

        [SerializeField]
        private ModuleGeneralStats m_powerUseStat = ModuleGeneralStats.Off;
        [SerializeField]
        private ModuleGeneralStats m_powerGenStat = ModuleGeneralStats.Off;

        [SerializeField]
        private ParticleEffect m_internalExplosionPrefab;

        [SerializeField]
        private string m_name;

        [SerializeField]
        private string m_description;

        /// <summary>
        /// Owning ship; Update treats a null ship the same as a ship out of battle.
        /// </summary>
        protected Ship m_ship;
        protected LayerMask m_mask;
        protected int m_side;
        /// <summary>
        /// Current health, reset to m_maxHealth by StartBattle; TakeDamage does nothing once it is
        /// zero or below.
        /// </summary>
        protected float m_health;
        private ShipCell m_cell;
        public Transform Transform { get; private set; }

        /// <summary>
        /// Serializes the size and the maximum health, not the current one, into a JSON object with
        /// the keys size and health.
        /// </summary>
        public string GetStats()
        {
            Dictionary<string, object> stats = new Dictionary<string, object> ();
            stats.Add("size", m_size);
            stats.Add("health", m_maxHealth);

            return JsonConvert.SerializeObject(stats);
        }

        [SerializeField]
        private int m_armor;

        [SerializeField]
        private float m_reflect;

        [SerializeField]
        private float m_powerUsage;
        [SerializeField]
        private float m_powerGeneration;
        [SerializeField]
        private float m_mass;

        [SerializeField]
        private ModuleStats m_weaponArmorStat;
        [SerializeField]
        private ModuleStats m_weaponShieldStat;
        [SerializeField]
        private ModuleStats m_defenseBallisticStat;
        [SerializeField]
        private ModuleStats m_defenseMissileStat;
        [SerializeField]
        private ModuleStats m_defenseEnergyStat;

        [SerializeField]
        private AudioClip m_explosionAudioClip;
        /// <summary>
        /// Seconds left before the module works again; set from outside through
        /// temporaryOfflineTime and counted down by Update during battle.
        /// </summary>
        private float m_temporaryOfflineTime;
        /// <summary>
        /// Offline state last reported to the ship, so the ship is only told when it changes.
        /// </summary>
        private bool m_lastOffline = false;
        /// <summary>
        /// Makes the half-health event fire once; no method here clears it, not even StartBattle.
        /// </summary>
        private bool m_damageHalfEventSent = false;

        /// <summary>
        /// Keeps the enemy list for subclasses, refills health to the maximum and hides the
        /// module's sprite for the fight.
        /// </summary>
        public virtual void StartBattle(List<Ship> enemies)
        {
            m_enemies = enemies;
            m_health = m_maxHealth;
            GetComponent<SpriteRenderer>().enabled = false;
        }

        public virtual void OnModulePlaced()
        {
        }

        public void SetKey(string s)
        {
            m_moduleKey = s;
        }
        public void SetColor(Color color)
        {
            GetComponent<SpriteRenderer>().color = color;
        }
        public Vector2 GetSizeVector()
        {
            return new Vector2(m_size.x, m_size.y);
        }
        public IntVector2 GetSize()
        {
            return m_size;
        }


        public ModuleTypes moduleType { get { return m_type; } }
        public Sprite icon { get { return m_icon; } }
        public IntVector2 size { get { return m_size; }
            set
            {
                m_size = value;
            }
        }

        public string moduleKey { get { return m_moduleKey; } }

        /// <summary>
        /// Number of grid cells the module covers, e.g. a 2 by 3 module fills 6.
        /// </summary>
        public int slotCount { get { return m_size.x*m_size.y; } }

        private void Awake()
        {
            Transform = GetComponent<Transform>();
        }

        /// <summary>
        /// Runs every frame: in battle, ModuleUpdate is skipped while the offline timer is still
        /// positive, and afterwards the timer keeps falling below zero without being clamped.
        /// </summary>
        private void Update()
        {
            if (m_ship != null && m_ship.isInBattle)
            {
                // Temp 'offline'
                m_temporaryOfflineTime -= Time.deltaTime;
                bool offline = true;
                if (m_temporaryOfflineTime <= 0)
                {
                    offline = false;
                    ModuleUpdate();
                }

                // Only a change of state reaches the ship, passing the new offline flag; e.g. a
                // timer set to 2 seconds reports true on the next frame and false once 2 seconds
                // have passed.
                if (m_lastOffline != offline)
                {
                    m_lastOffline = offline;
                    m_ship.SetModulePowered(this, offline);
                }
            }
            else
            {
                // Also reached when no ship is assigned, so subclasses get ShipOutOfBattle on
                // every such frame.
                ShipOutOfBattle();
            }
        }

        protected List<Ship> m_enemies = new List<Ship>();

        protected virtual void ShipOutOfBattle()
        {

        }

        /// <summary>
        /// Per-frame battle hook for subclasses, called only while the module is not temporarily
        /// offline.
        /// </summary>
        protected virtual void ModuleUpdate()
        {

        }

        protected bool m_isEnabled = true;

        /// <summary>
        /// Kills the module without its blast harming the ship: the explosion sound and effect
        /// still play, the ship is told with false, and the object is deactivated instead of
        /// destroyed.
        /// </summary>
        public void ImminentDestroy()
        {
            m_health = 0;
            Explode(false);
            EventManager.Send<ModuleDestroyedEvent>(new ModuleDestroyedEvent() { module = this });
            m_ship.ModuleDestroyed(this, false);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Scales both damage and DPS by the battle's DamageMultiplier and reduces the damage by
        /// armor. It then lowers health, sends damage events and destroys the module at zero; hits
        /// on a module already at zero health are ignored.
        /// </summary>
        public override void TakeDamage(float dmg, bool armorFromDPS = false, float dps = 0f, bool isLaser = false, bool isExplosive = false)
        {
            float tdmg = dmg * BehaviourSingleton<BattleManager>.Instance.DamageMultiplier;
            float tdps = dps * BehaviourSingleton<BattleManager>.Instance.DamageMultiplier;
            if (m_health > 0)
            {
                float damage = tdmg;
                // DPS-based armor: lasers scale damage by the fixed m_reflect, other hits by the
                // share of DPS left after armor, e.g. tdps 50 and armor 10 give 0.8, so 10 damage
                // becomes 8.
                if (armorFromDPS && tdps > 0)
                {
                    float reflect = 0;
                    if (isLaser)
                        reflect = m_reflect;
                    else
                        reflect = ((tdps - m_armor) / tdps);

                    // When armor exceeds the DPS the factor turns negative, and the clamp makes
                    // that 0 damage instead of healing.
                    damage = Mathf.Max(0, tdmg * reflect);
                }
                else
                {
                    // Flat armor: e.g. 10 damage against armor 4 leaves 6, and armor of 10 or more
                    // leaves 0.
                    damage = Mathf.Max(0, tdmg - m_armor);
                }

                base.TakeDamage(damage, armorFromDPS, tdps, isLaser, isExplosive);

                m_health -= damage;

                EventManager.Send<ModuleDamagedEvent>(new ModuleDamagedEvent() { module = this, damage = damage });
                if(!m_damageHalfEventSent && m_health < m_maxHealth / 2f)
                {
                    m_damageHalfEventSent = true;
                    EventManager.Send(new ModuleLostHalfHealth() { module = this });
                }

                // Destruction: the blast damages the ship around the cell, the ship is told with
                // true, and the GameObject is destroyed.
                if (m_health <= 0)
                {
                    Explode(true);
                    EventManager.Send<ModuleDestroyedEvent>(new ModuleDestroyedEvent() { module = this });
                    m_ship.ModuleDestroyed(this, true);
                    Destroy(gameObject);
                }
            }
        }

        /// <summary>
        /// Only modules with a positive explosion radius make a sound, an effect or area damage;
        /// the area damage needs the module's cell to be set.
        /// </summary>
        private void Explode(bool doDamage)
        {
            if (m_explosionRadius > 0)
            {
                if (m_explosionAudioClip != null)
                    BehaviourSingleton<AudioManager>.Instance.Play(AudioManager.Channel.SoundEffectsGeneric, m_explosionAudioClip);
                if (doDamage)
                    m_ship.DealAoeDamageAt(m_explosionDamage, m_cell.GridPosition, m_explosionRadius);
                NonPersistentSingleton<EffectManager>.Instance.SpawnExplosion(m_explosionRadius, m_internalExplosionPrefab, Transform.position);
            }
        }

        /// <summary>
        /// Hard price for the part not yet covered by the paid amount, rounded up: cost 100, hard
        /// cost 10 and soft 30 give progress 0.7 and a result of 7, and soft equal to the cost
        /// gives 0.
        /// </summary>
        public int GetHardCost(int soft)
        {
            float progress = 1 - (float)soft / m_cost;
            return Mathf.CeilToInt(m_hardCost * progress);
        }

        /// <summary>
        /// Remaining price after the paid amount, e.g. cost 100 with soft 30 gives 70.
        /// </summary>
        public int GetSoftCost(int soft)
        {
            if (soft >= m_cost) return m_cost;
            return m_cost - soft;
        }

        #region Getters & Setters
        public int side
        {
            get { return m_side; }
        }
        /// <summary>
        /// Turns the side into a one-bit layer mask, e.g. side 0 gives 1 and side 3 gives 8;
        /// ShieldModule overrides it and still calls it first.
        /// </summary>
        public virtual void SetSide(int value)
        {
            m_side = value;
            m_mask = (int)Mathf.Pow(2, m_side);
        }
        public Ship ship
        {
            get { return m_ship; }
            set { m_ship = value; }
        }
        public float mass
        {
            get { return m_mass; }
            set { m_mass = value; }
        }
        public float health
        {
            get { return m_health; }
            set { m_health = value; }
        }
        public float maxHealth
        {
            get { return m_maxHealth; }
            set { m_maxHealth = value; }
        }
        public float powerUsage
        {
            get { return m_powerUsage; }
            set { m_powerUsage = value; }
        }
        public float powerGeneration
        {
            get { return m_powerGeneration; }
            set { m_powerGeneration = value; }
        }
        public bool isEnabled
        {
            get { return m_isEnabled; }
            set { m_isEnabled = value; }
        }
        public ShipCell cell
        {
            get { return m_cell; }
            set { m_cell = value; }
        }
        /// <summary>
        /// The setter truncates to an int, so 3.7 becomes armor 3.
        /// </summary>
        public float armor
        {
            get { return m_armor; }
            set { m_armor = (int)value; }
        }
        public virtual void OnModuleDragged()
        {
        }
        #endregion


        public string moduleName
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public string description
        {
            get { return m_description; }
        }
        public ModuleCategories category
        {
            get { return m_category; }
        }
        public float explosionRadius
        {
            get { return m_explosionRadius; }
            set { m_explosionRadius = (int)value; }
        }
        public float explosionDamage
        {
            get { return m_explosionDamage; }
            set { m_explosionDamage = value; }
        }
        public float reflect
        {
            get { return m_reflect; }
            set { m_reflect = value; }
        }
        public int cost
        {
            get { return m_cost; }
            set { m_cost = value; }
        }
        public int requiredPlayerLevel
        {
            get { return m_requiredPlayerLevel; }
            set { m_requiredPlayerLevel = value; }
        }
        public int techTreeIndex
        {
            get { return m_techTreeIndex; }
            set { m_techTreeIndex = value; }
        }
        /// <summary>
        /// Setting a positive time takes the module offline in battle until Update counts it down.
        /// </summary>
        public float temporaryOfflineTime
        {
            get { return m_temporaryOfflineTime; }
            set { m_temporaryOfflineTime = value; }
        }

        private string m_moduleKey = "";
        public int hardCost
        {
            get { return m_hardCost; }
            set { m_hardCost = value; }
        }
        public ModuleGeneralStats durabilityStat { get { return m_durabilityStat; } }
        public ModuleGeneralStats damageStat { get { return m_damageStat; } }
        public ModuleGeneralStats powerUseStat { get { return m_powerUseStat; } }

        public ModuleStats weaponArmorStat { get { return m_weaponArmorStat; } }
        public ModuleStats weaponShieldStat { get { return m_weaponShieldStat; } }
        public ModuleStats defenseBallisticStat { get { return m_defenseBallisticStat; } }
        public ModuleStats defenseEnergyStat { get { return m_defenseEnergyStat; } }
        public ModuleStats defenseMissileStat { get { return m_defenseMissileStat; } }
        public ModuleGeneralStats powerGenStat { get { return m_powerGenStat; } }
        /// <summary>
        /// Scale before any flip; zero means not captured yet, and Flip or Unflip records it on
        /// first use.
        /// </summary>
        private Vector3 m_originalScale = Vector3.zero;

        public void Bounce()
        {
            // A bounce still running is finished first, so the scale captured here is the full one.
            Transform.DOKill(true);
            var scale = Transform.localScale;
            // Targeting the Transform lets the DOKill above find and finish this sequence on the
            // next call.
            var seq = DOTween.Sequence().SetTarget(Transform);
            // Shrinks to three quarters in 0.05 s, then returns to the captured scale in 0.15 s.
            seq = seq.Append(Transform.DOScale(scale * 0.75f, 0.05f));
            seq = seq.Append(Transform.DOScale(scale, 0.15f));
            seq.Play();
        }

        /// <summary>
        /// Mirrors horizontally against the scale captured on first use, so repeated calls keep the
        /// same mirrored scale instead of flipping back and forth.
        /// </summary>
        internal void Flip()
        {
            if (m_originalScale == Vector3.zero)
                m_originalScale = Transform.localScale;
            Transform.localScale = new Vector3(-m_originalScale.x, m_originalScale.y, m_originalScale.z);
        }

        /// <summary>
        /// Restores the captured scale; called before any Flip, it simply records and keeps the
        /// current scale.
        /// </summary>
        internal void Unflip()
        {
            if (m_originalScale == Vector3.zero)
                m_originalScale = Transform.localScale;
            Transform.localScale = new Vector3(m_originalScale.x, m_originalScale.y, m_originalScale.z);
        }
    }
}

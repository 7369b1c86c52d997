/*
 * Keeps the game's module prefabs and the icons shown for each module category. ApplyConfig takes
 * a list of config entries, finds or loads one prefab per entry by name, writes that entry's stats
 * onto it, and then calls Initialize to rebuild the name-keyed lookup. GetModulePrefab and
 * moduleCount read that lookup, so they only see modules added before the last Initialize. The
 * values property, HasNewTechAvailable and GetModulesOfCategory read the serialized list directly.
 * Category icons and localization keys come from two switches that fall back to the armor entry.
 */
using ShipBuilding.Modules;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Data
{
    [CreateAssetMenu(fileName = "ModuleDatabase", menuName = "Scriptable Objects/ModuleDatabase")]
    public class ModuleDatabase : CustomScriptableObject<ModuleDatabase>
    {
        [SerializeField]
        private List<Module> m_values = new List<Module>();

        [SerializeField]
        private Sprite m_iconWeapons;

        [SerializeField]
        private Sprite m_iconDefense;

        [SerializeField]
        private Sprite m_iconSystem;

        [SerializeField]
        private Sprite m_iconBallistic;

        [SerializeField]
        private Sprite m_iconEnergy;

        [SerializeField]
        private Sprite m_iconMissile;

        [SerializeField]
        private Sprite m_iconArmor;

        [SerializeField]
        private Sprite m_iconShield;

        [SerializeField]
        private Sprite m_iconDefenseSystem;

        [SerializeField]
        private Sprite m_iconEngine;

        [SerializeField]
        private Sprite m_iconPower;

        [SerializeField]
        private Sprite m_iconUtility;

        [SerializeField]
        private Sprite m_iconSupport;

        /// <summary>
        /// Lookup from a module's object name to its prefab. It stays empty until Initialize fills
        /// it from m_values.
        /// </summary>
        private Dictionary<string, Module> _modulePrefabs =
            new Dictionary<string, Module>();

        public override void Initialize()
        {
            base.Initialize();
            // A rebuilt dictionary replaces the old one. If two listed modules share an object
            // name, ToDictionary throws.
            _modulePrefabs = m_values.ToDictionary(x => x.name, y => y);
        }

        /// <summary>
        /// Makes or updates the module prefab of each entry of the config's "modules" list, in list order. A module
        /// the database does not hold yet is loaded from Resources "Modules/&lt;name&gt;" as the component its stats
        /// call for (see ModuleComponentType); the stats are then written onto the prefab.
        /// </summary>
        public void ApplyConfig(List<ModuleData> modules)
        {
            foreach (ModuleData data in modules)
            {
                // Entries are matched by the Unity object name, not by moduleName.
                Module module = m_values.FirstOrDefault(x => x.name == data.name);
                if (module == null)
                {
                    // The type argument makes Resources.Load return only an asset of that
                    // component type. Otherwise the result is null and the entry is skipped below.
                    module = Resources.Load("Modules/" + data.name, ModuleComponentType(data)) as Module;
                    if (module == null)
                    {
                        DebugWrapper.LogWarning("No prefab for module " + data.name);
                        continue;
                    }
                    // Appending the module here means a later entry with the same name updates
                    // this prefab instead of loading it again.
                    m_values.Add(module);
                }

                ApplyModuleData(module, data);
            }

            // Rebuilds the lookup so that newly added modules can be found by GetModulePrefab.
            Initialize();
        }

        /// <summary>
        /// The module class whose stats the entry fills: point defense, shield, engine, or for a weapon (damage above
        /// 0) a laser (beam duration), missile launcher (a count of missiles with a speed), mine layer (a count of
        /// mines with a lifetime), shotgun (a count of pellets), piercing gun (damage drop-off) or plain gun; anything
        /// else is a plain module (armor, reactor).
        /// </summary>
        private static System.Type ModuleComponentType(ModuleData data)
        {
            // The tests run in order and the first match wins. For example, pdr 2 with dmg 5 gives
            // PointDefense. dmg 10 with mc 3 and mlf 5 but mspd 0 gives MineLauncher. dmg 10 with
            // only mc 3 gives Shotgun.
            if (data.pdr > 0) return typeof(PointDefense);
            if (data.sr > 0) return typeof(ShieldModule);
            if (data.ep > 0 || data.ts > 0) return typeof(ShipBuilding.Modules.Engine);
            if (data.dmg <= 0) return typeof(Module);
            if (data.dur > 0) return typeof(Laser);
            if (data.mc > 0 && data.mspd > 0) return typeof(Missile);
            if (data.mc > 0 && data.mlf > 0) return typeof(MineLauncher);
            if (data.mc > 0) return typeof(Shotgun);
            if (data.ddo > 0) return typeof(PiercingBallistic);
            return typeof(Gun);
        }

        /// <summary>
        /// Writes one config entry onto a prefab. The shared stats go onto every module, and each
        /// typed block below runs when the module's class is, or derives from, the type it tests.
        /// </summary>
        private static void ApplyModuleData(Module module, ModuleData data)
        {
            // Kind, category and the sprite that shows the module on the grid have no setters: they are prefab data,
            // written the way the engine writes a prefab's serialized fields.
            JsonUtility.FromJsonOverwrite("{\"m_type\":" + data.t + ",\"m_category\":" + data.c + "}", module);
            // The renderer is added first so the sprite assignment below always has a component to
            // write to.
            if (module.GetComponent<SpriteRenderer>() == null)
                module.gameObject.AddComponent<SpriteRenderer>();
            // The icon sprite is renamed to the config name.
            if (module.icon != null)
                module.icon.name = data.name;
            // The grid renderer shows the module's icon, which is null if the module has none.
            module.GetComponent<SpriteRenderer>().sprite = module.icon;
            // A display name already set on the prefab is kept; the config name is used only when
            // it is empty.
            if (string.IsNullOrEmpty(module.moduleName))
                module.moduleName = data.name;

            module.requiredPlayerLevel = data.rl;
            module.techTreeIndex = data.i;
            // Width and height give the grid footprint, so w 2, h 1 gives a size of (2, 1).
            module.size = new IntVector2(data.w, data.h);
            module.armor = data.a;
            module.reflect = data.r;
            module.powerUsage = data.pu;
            module.powerGeneration = data.pg;
            module.mass = data.m;
            module.maxHealth = data.hlt;
            module.explosionRadius = data.er;
            module.explosionDamage = data.ed;
            module.cost = data.cst;
            module.hardCost = data.hcst;
            module.Visible = data.Visible;
            module.Modification = data.Modification;
            // An empty or null string gives an empty list. Any other value is parsed as a JSON
            // array of addon descriptions.
            module.ModDescription = string.IsNullOrEmpty(data.ModDescription)
                ? new List<Module.ModuleAddonDescription>()
                : Newtonsoft.Json.JsonConvert.DeserializeObject<List<Module.ModuleAddonDescription>>(data.ModDescription);

            var engine = module as ShipBuilding.Modules.Engine;
            if (engine != null)
            {
                engine.enginePower = data.ep;
                engine.turnSpeed = data.ts;
            }

            var gun = module as Gun;
            if (gun != null)
            {
                gun.damage = data.dmg;
                gun.attackSpeed = data.ats;
                gun.fireCone = data.fc;
                gun.shootSpread = data.ss;
                gun.range = data.rng;
                gun.impactPush = data.ip;
                gun.impactForce = data.imf;
                gun.recoilPush = data.rp;
                gun.recoilForce = data.rf;
            }

            // A shotgun's pellet count is prefab data, like the kind above.
            if (module is Shotgun)
                JsonUtility.FromJsonOverwrite("{\"m_shotCount\":" + data.mc + "}", module);

            var laser = module as Laser;
            if (laser != null)
                laser.duration = data.dur;

            var piercing = module as PiercingBallistic;
            if (piercing != null)
                piercing.damageDropOff = data.ddo;

            var missile = module as Missile;
            if (missile != null)
            {
                missile.missileExplosionRadius = data.mer;
                // The mc value also drives the shotgun pellet count and the mine count, so one
                // config field serves all three.
                missile.missileCount = data.mc;
                missile.missileExplosionForce = data.mef;
                missile.missileLifetime = data.mlf;
                missile.missileSpeed = data.mspd;
                missile.missileAcceleration = data.macc;
                missile.missileFlightJitter = data.mfj;
            }

            var mines = module as MineLauncher;
            if (mines != null)
            {
                // Mines read the same mer, mef and mlf fields that missiles use.
                mines.mineExplosionRadius = data.mer;
                mines.mineCount = data.mc;
                mines.mineExplosionForce = data.mef;
                mines.mineLifetime = data.mlf;
            }

            var shield = module as ShieldModule;
            if (shield != null)
            {
                // The sr value that selects ShieldModule in ModuleComponentType also becomes the
                // shield radius.
                shield.radius = data.sr;
                shield.absorbAmount = data.sa;
                shield.regen = data.smr;
                shield.regenSpeed = data.srs;
            }

            var pointDefense = module as PointDefense;
            if (pointDefense != null)
            {
                // The pdr value that selects PointDefense in ModuleComponentType also becomes its
                // radius.
                pointDefense.Radius = data.pdr;
                pointDefense.ShootDownChanceMissile = data.pdmsc;
                pointDefense.ShootDownChanceMine = data.pdmnc;
                pointDefense.ShootDownChanceTorpedo = data.pdtc;
                pointDefense.ShootDelay = data.pdd;
            }
        }

        /// <summary>
        /// Reads the lookup, not the list, so it depends on Initialize having run. An unknown id
        /// logs a warning and returns null.
        /// </summary>
        public Module GetModulePrefab(string id)
        {
            if (_modulePrefabs.ContainsKey(id))
            {
                return _modulePrefabs[id];
            }
            DebugWrapper.LogWarning("No such module in database! ID: " + id);

            return null;
        }

        /// <summary>
        /// Gives callers the serialized list itself, so a change made through it alters the
        /// database.
        /// </summary>
        public List<Module> values
        {
            get
            {
                return m_values;
            }
        }

        /// <summary>
        /// Returns true as soon as any module whose required level is at or below the player's
        /// level has a name that is missing from the unlocked tech list. If the list is empty, it
        /// returns false.
        /// </summary>
        public bool HasNewTechAvailable()
        {
            List<string> techUnlocks = Singleton<PlayerData>.Instance.TechUnlocks;
            foreach (Module value in m_values)
            {
                // The unlocked list holds module object names, so the check compares by name.
                if (value.requiredPlayerLevel <= Singleton<PlayerData>.Instance.PlayerLevel && !techUnlocks.Contains(value.name))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Categories are tested as bit flags, so any shared bit counts. For example, a module
        /// marked Weapons and Ballistic is returned when asking for Weapons.
        /// </summary>
        public List<Module> GetModulesOfCategory(ModuleCategories category)
        {
            List<Module> list = new List<Module>();
            foreach (Module value in m_values)
            {
                // A query made of several flags returns the modules that share at least one of
                // them.
                if ((value.category & category) > 0)
                {
                    list.Add(value);
                }
            }

            return list;
        }

        /// <summary>
        /// Counts the lookup, which can differ from values.Count until Initialize runs after the
        /// list changes.
        /// </summary>
        public int moduleCount
        {
            get
            {
                return _modulePrefabs.Count;
            }
        }
        
        /// <summary>
        /// Only a single category value is matched. Combined flags or any value not listed return
        /// the armor icon.
        /// </summary>
        internal Sprite GetCategorySprite(ModuleCategories category)
        {
            switch (category)
            {
                case ModuleCategories.Armor:
                    return m_iconArmor;
                case ModuleCategories.Ballistic:
                    return m_iconBallistic;
                case ModuleCategories.Defense:
                    return m_iconDefense;
                case ModuleCategories.Energy:
                    return m_iconEnergy;
                case ModuleCategories.Engine:
                    return m_iconEngine;
                case ModuleCategories.Missile:
                    return m_iconMissile;
                case ModuleCategories.Power:
                    return m_iconPower;
                case ModuleCategories.Shield:
                    return m_iconShield;
                case ModuleCategories.Support:
                    return m_iconSupport;
                case ModuleCategories.System:
                    return m_iconSystem;
                case ModuleCategories.Utility:
                    return m_iconUtility;
                case ModuleCategories.Weapons:
                    return m_iconWeapons;
            }

            return m_iconArmor;
        }

        /// <summary>
        /// Returns a localization key, not display text. Unmatched or combined values fall back to
        /// the armor key, as GetCategorySprite does.
        /// </summary>
        internal string GetCategoryName(ModuleCategories category)
        {
            switch (category)
            {
                case ModuleCategories.Armor:
                    return "%CATEGORY_ARMOR%";
                case ModuleCategories.Ballistic:
                    return "%CATEGORY_BALLISTIC%";
                case ModuleCategories.Defense:
                    return "%CATEGORY_DEFENSE%";
                case ModuleCategories.Energy:
                    return "%CATEGORY_ENERGY%";
                case ModuleCategories.Engine:
                    return "%CATEGORY_ENGINE%";
                case ModuleCategories.Missile:
                    return "%CATEGORY_MISSILE%";
                case ModuleCategories.Power:
                    return "%CATEGORY_POWER%";
                case ModuleCategories.Shield:
                    return "%CATEGORY_SHIELD%";
                case ModuleCategories.Support:
                    return "%CATEGORY_SUPPORT%";
                case ModuleCategories.System:
                    return "%CATEGORY_SYSTEM%";
                case ModuleCategories.Utility:
                    return "%CATEGORY_UTILITY%";
                case ModuleCategories.Weapons:
                    return "%CATEGORY_WEAPONS%";
            }

            return "%CATEGORY_ARMOR%";
        }

        internal string GetLocalizedCategoryName(ModuleCategories category)
        {
            // The key is converted with no format arguments.
            return BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(GetCategoryName(category), new object[0]);
        }
    }
}

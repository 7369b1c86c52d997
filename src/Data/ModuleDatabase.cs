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

        private Dictionary<string, Module> _modulePrefabs =
            new Dictionary<string, Module>();

        public override void Initialize()
        {
            base.Initialize();
            // ToDictionary throws if two modules share a name, so every module in m_values needs a
            // unique asset name. Until Initialize runs, the dictionary is empty and every lookup
            // misses.
            _modulePrefabs = m_values.ToDictionary(x => x.name, y => y);
        }

        public Module GetModulePrefab(string id)
        {
            // A missing id logs a warning and returns null rather than throwing, so callers must
            // check for null.
            if (_modulePrefabs.ContainsKey(id))
            {
                return _modulePrefabs[id];
            }
            DebugWrapper.LogWarning("No such module in database! ID: " + id);

            return null;
        }

        public List<Module> values
        {
            get
            {
                return m_values;
            }
        }

        public bool HasNewTechAvailable()
        {
            List<string> techUnlocks = Singleton<PlayerData>.Instance.TechUnlocks;
            foreach (Module value in m_values)
            {
                // A part counts as new when the player's level meets its requirement but its name
                // is not yet in TechUnlocks. The check returns on the first such part.
                if (value.requiredPlayerLevel <= Singleton<PlayerData>.Instance.PlayerLevel && !techUnlocks.Contains(value.name))
                {
                    return true;
                }
            }

            return false;
        }

        public List<Module> GetModulesOfCategory(ModuleCategories category)
        {
            List<Module> list = new List<Module>();
            foreach (Module value in m_values)
            {
                // Categories are combined as bit flags, so a module matches when it shares any bit
                // with the query. Passing a combined value returns modules from all of its
                // categories, and passing zero returns none.
                if ((value.gategory & category) > 0)
                {
                    list.Add(value);
                }
            }

            return list;
        }

        public int moduleCount
        {
            get
            {
                // This counts distinct names in the lookup, not m_values, so it reads zero before
                // Initialize.
                return _modulePrefabs.Count;
            }
        }
        
        /// <summary>
        /// Only single category values have their own icon. Combined or unknown flags fall back to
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
        /// These are localization keys, not display text. Unmatched values, including combined
        /// flags, fall back to the armor key.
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

using System.Collections.Generic;
using Assets.Scripts.Effects;
using EngineStub;
using ShipBuilding.Modules;
using UnityEngine;
using static Host.UiParts;

namespace Host
{
    /// <summary>
    /// Prefab data of a Ship prefab (every screen that shows ships has one): the colours of its build cells (by the
    /// kinds of module a cell takes, and the placement highlights) and of its battle cells (health from broken to
    /// whole, destroyed, hit flash), and the smoke a badly damaged battle cell may give off.
    /// </summary>
    public static class ShipParts
    {
        /// <summary>A Ship prefab with this data, for a scene's serialized ship prefab field.</summary>
        public static Ship Prefab(string name = "ShipPrefab")
        {
            var ship = Placeholders.Prefab(name, typeof(Ship)).GetComponent<Ship>();
            Fill(ship);
            return ship;
        }

        public static void Fill(Ship shipPrefab)
        {
            var build = Get<ShipBuildCell>(shipPrefab, "m_buildCellPrefab");
            Set(build, "m_internalColor", new Color(0.3f, 0.5f, 1f, 0.8f));
            Set(build, "m_externalColor", new Color(1f, 0.55f, 0.2f, 0.8f));
            Set(build, "m_engineColor", new Color(0.4f, 1f, 0.4f, 0.8f));
            Set(build, "m_canPlaceColor", Color.green);
            Set(build, "m_canPlaceOccupiedColor", Color.yellow);
            Set(build, "m_cannotPlaceColor", Color.red);
            Set(build, "m_occupiedColor", new Color(0.5f, 0.5f, 0.5f, 0.8f));

            var battle = Get<ShipBattleCell>(shipPrefab, "m_battleCellPrefab");
            Set(battle, "m_healthColors", new List<Color>
            {
                Color.red, new Color(1f, 0.5f, 0f), Color.yellow, Color.green
            });
            Set(battle, "m_destroyedColor", new Color(0.2f, 0.2f, 0.2f, 1f));
            Set(battle, "m_flashColor", Color.white);

            var smoke = Placeholders.Prefab("Smoke", typeof(ParticleEffect));
            if (smoke.GetComponent<ParticleSystem>() == null)
                smoke.AddComponent<ParticleSystem>();
            Set(battle, "m_smokePrefabs", new List<ParticleEffect> { smoke.GetComponent<ParticleEffect>() });
        }
    }
}

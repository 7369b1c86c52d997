using System;
using System.Linq;
using System.Reflection;
using EngineStub;

namespace Host
{
    /// <summary>
    /// Scene data: the builders of the game's scenes (host/Scenes/), in build order. Each holds only what the code
    /// cannot run without: the root objects, array sizes and the few values a job needs.
    /// </summary>
    public static class Scenes
    {
        /// <summary>The game's scenes in build order; the first is loaded at start.</summary>
        public static readonly string[] BuildOrder =
        {
            "LoadShipyard", "PlayerMenu", "NamePrompt", "RerollScene", "BattleScene", "PrepareMission", "BlackMarket",
        };

        /// <summary>Registers the builder (a static class NameScene, or Name for names ending in Scene, with a static
        /// Build method) of each scene that has one; returns the first.</summary>
        public static string Register()
        {
            string first = null;
            foreach (var name in BuildOrder)
            {
                var type = typeof(Scenes).Assembly.GetType("Host." + (name.EndsWith("Scene") ? name : name + "Scene"));
                var build = type?.GetMethod("Build", BindingFlags.Public | BindingFlags.Static);
                if (build == null) continue;
                World.RegisterScene(name, (Action)Delegate.CreateDelegate(typeof(Action), build));
                first = first ?? name;
            }
            return first;
        }
    }
}

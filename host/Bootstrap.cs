using System;
using System.IO;
using EngineStub;
using UnityEngine;
using Zenject;

namespace Host
{
    /// <summary>
    /// Does the engine's part of starting the game: the server stand-in on this machine, a fresh world over a data
    /// folder, the project settings, the project installer, the scene builders and animation events, the first scene.
    /// Tests start the game through this same class.
    /// </summary>
    public sealed class Bootstrap : IDisposable
    {
        private Bootstrap(string dataFolder)
        {
            Environment.SetEnvironmentVariable("SERVER_TYPE", "Local");
            World.Reset(dataFolder);
            GameServer.GameServerStandIn.Start(Path.Combine(World.DataFolder, "server"), Server.ServerUrl.Current);
            // Project settings: the physics layer the projectiles use.
            World.LayerNames[12] = "Projectile";
            if (!ProjectContextHasInstaller())
                ProjectContext.Register<Installers.ProjectInstaller>();
            var first = Scenes.Register();
            Animations.Register();
            if (first != null)
                UnityEngine.SceneManagement.SceneManager.LoadScene(first);
            World.Step();
            Commands = new Commands();
        }

        public Commands Commands { get; }

        public static Bootstrap Start(string dataFolder) => new Bootstrap(dataFolder);

        private static bool ProjectContextHasInstaller() => System.Linq.Enumerable.Contains(ProjectContext.InstallerTypes, typeof(Installers.ProjectInstaller));

        /// <summary>Runs frames until the condition holds; false when the time limit (unscaled seconds) passes first.</summary>
        public bool RunUntil(Func<bool> condition, float seconds = 60) => World.RunUntil(condition, seconds);

        public void Dispose()
        {
            foreach (var b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                World.CallMessage(b, "OnApplicationQuit");
            GameServer.GameServerStandIn.Stop();
        }
    }
}

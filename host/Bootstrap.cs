using System;
using EngineStub;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Does the engine's part of starting the game: a fresh world over a data folder, the scene builders and animation
    /// events, the first scene. Tests start the game through this same class.
    /// </summary>
    public sealed class Bootstrap : IDisposable
    {
        private Bootstrap(string dataFolder)
        {
            World.Reset(dataFolder);
            var first = Scenes.Register();
            Animations.Register();
            if (first != null)
                UnityEngine.SceneManagement.SceneManager.LoadScene(first);
            World.Step();
            Commands = new Commands();
        }

        public Commands Commands { get; }

        public static Bootstrap Start(string dataFolder) => new Bootstrap(dataFolder);

        /// <summary>Runs frames until the condition holds; false when the time limit (unscaled seconds) passes first.</summary>
        public bool RunUntil(Func<bool> condition, float seconds = 60) => World.RunUntil(condition, seconds);

        public void Dispose()
        {
            foreach (var b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
                World.CallMessage(b, "OnApplicationQuit");
        }
    }
}

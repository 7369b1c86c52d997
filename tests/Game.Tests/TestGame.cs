using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using EngineStub;
using Host;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>The game started the way the host starts it, over a fresh data folder that is removed afterwards.</summary>
    public sealed class TestGame : IDisposable
    {
        private readonly bool m_ownsFolder;

        private TestGame(string folder, bool ownsFolder)
        {
            Folder = folder;
            m_ownsFolder = ownsFolder;
            World.EchoLog = false;
            ResetStatics();
            Host = Bootstrap.Start(folder);
        }

        public string Folder { get; }
        public Bootstrap Host { get; }

        public static TestGame Start() => new TestGame(Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")), true);

        /// <summary>The game started again over the same data folder, as a second run of the host would be.</summary>
        public TestGame Restart()
        {
            Host.Dispose();
            return new TestGame(Folder, true);
        }

        /// <summary>
        /// The game started again after <paramref name="change"/> edited the player's profile where the server stand-in
        /// keeps it (stopped meanwhile): how a test reaches what takes long to play or hours to come.
        /// </summary>
        public TestGame RestartWithProfile(Action<JObject> change)
        {
            GameServer.GameServerStandIn.Stop();
            var file = Path.Combine(Folder, "server", "players", PlayerPrefs.GetString("playerId") + ".json");
            var profile = JObject.Parse(File.ReadAllText(file));
            change(profile);
            File.WriteAllText(file, profile.ToString());
            return Restart();
        }

        /// <summary>Runs a host command and returns what it printed.</summary>
        public string Run(string command) => Host.Commands.Execute(command);

        public string Tree(string path = "") => Run("tree " + path);

        public static GameObject Find(string path) => Commands.FindAll(path).FirstOrDefault();

        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        /// <summary>Runs frames until the condition holds; fails the test when it doesn't within the time.</summary>
        public void WaitFor(Func<bool> condition, float seconds = 60, string what = "the condition")
        {
            Assert.True(Host.RunUntil(condition, seconds), "timed out waiting for " + what);
        }

        /// <summary>Boots until the doors have opened on the scene the login leads to.</summary>
        public void Boot(string scene = "PlayerMenu")
        {
            WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == scene && UI.Doors.Instance != null && UI.Doors.Instance.IsOpen, 120, scene);
            World.Run(1);
        }

        public void Dispose()
        {
            Host.Dispose();
            if (m_ownsFolder)
                try { Directory.Delete(Folder, true); } catch (IOException) { }
        }

        private static readonly List<(FieldInfo field, object value)> s_initialStatics = new List<(FieldInfo, object)>();

        /// <summary>
        /// Before any test runs: the value of each of the game's static fields as a new process has it (reading a type's
        /// fields runs its static constructor once).
        /// </summary>
        [ModuleInitializer]
        internal static void RecordStatics()
        {
            foreach (var type in typeof(Settings).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly)
                        s_initialStatics.Add((f, f.GetValue(null)));
            }
        }

        /// <summary>
        /// One process runs many games in turn: the game's static state (singletons, event listeners, flags) goes back to
        /// what a new process would have.
        /// </summary>
        public static void ResetStatics()
        {
            foreach (var (field, value) in s_initialStatics)
                field.SetValue(null, value);
            foreach (var type in typeof(Settings).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                foreach (var generic in new[] { typeof(Singleton<>), typeof(BehaviourSingleton<>), typeof(NonPersistentSingleton<>), typeof(Data.CustomScriptableObject<>) })
                    if (Derives(type, generic))
                        ClearStatics(generic.MakeGenericType(type));
                if (typeof(EventManager.IEvent).IsAssignableFrom(type) && !type.IsInterface)
                    ClearStatics(typeof(EventManager).GetNestedType("EventMethodListener`1", BindingFlags.NonPublic).MakeGenericType(type));
            }
        }

        private static bool Derives(Type type, Type generic)
        {
            for (var t = type.BaseType; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == generic && t.GetGenericArguments()[0] == type)
                    return true;
            return false;
        }

        private static void ClearStatics(Type type)
        {
            foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.IsLiteral && !f.IsInitOnly && !f.FieldType.IsValueType)
                    f.SetValue(null, null);
            foreach (var p in type.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (p.SetMethod != null && !p.PropertyType.IsValueType)
                    p.SetValue(null, null);
        }
    }
}

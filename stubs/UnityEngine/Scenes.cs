// Stand-in for the Unity engine's scene management: scenes are built by builders that the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using EngineStub;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// A handler added after the operation has finished is never called here, whereas Unity
        /// calls a completed handler that is added late at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            completed?.Invoke(this);
        }

        internal override bool KeepWaiting(Coroutine waiter) => !isDone;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly SceneData m_data;
        internal Scene(SceneData data) { m_data = data; }
        public string name => m_data?.Name ?? "";
        public int handle => m_data?.Handle ?? 0;
        public bool IsValid() => m_data != null;
        public GameObject[] GetRootGameObjects() => m_data?.Roots.Where(g => !g.m_destroyed).ToArray() ?? new GameObject[0];
        public static bool operator ==(Scene a, Scene b) => a.m_data == b.m_data;
        public static bool operator !=(Scene a, Scene b) => a.m_data != b.m_data;
        public override bool Equals(object o) => o is Scene s && s == this;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        private class Load
        {
            public string Name;
            public LoadSceneMode Mode;
            public AsyncOperation Operation;
        }

        private static readonly List<Load> s_loads = new List<Load>();
        internal static float s_levelLoadTime;
        internal static bool Building { get; private set; }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        static SceneManager()
        {
            World.Resetting += () => { s_loads.Clear(); Building = false; s_levelLoadTime = 0; };
        }

        public static int sceneCount => World.s_scenes.Count;
        public static Scene GetActiveScene() => new Scene(World.s_activeScene);
        public static Scene GetSceneAt(int index) => new Scene(World.s_scenes[index]);

        /// <summary>Loads at the end of the current frame, as the engine does.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Queue(sceneName, mode);

        private static AsyncOperation Queue(string name, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            if (name == null || !World.SceneNames.Contains(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            s_loads.Add(new Load { Name = name, Mode = mode, Operation = op });
            return op;
        }

        /// <summary>Performs the queued loads whose activation is allowed (called at the end of each frame).</summary>
        internal static void ProcessLoads()
        {
            foreach (var load in s_loads.ToArray())
            {
                // A load whose activation is held is skipped, and loads queued after it still go
                // ahead, whereas in Unity a held async load keeps the loads behind it from
                // completing.
                if (!load.Operation.allowSceneActivation) continue;
                s_loads.Remove(load);
                Perform(load.Name, load.Mode);
                load.Operation.Complete();
            }
        }

        private static void Unload(SceneData data)
        {
            foreach (var root in data.Roots.ToArray())
                World.DestroyNow(root);
            World.s_scenes.Remove(data);
            sceneUnloaded?.Invoke(new Scene(data));
        }

        private static void Perform(string name, LoadSceneMode mode)
        {
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
                foreach (var s in World.s_scenes.ToArray())
                    Unload(s);
            var previous = World.s_activeScene;
            var data = World.NewScene(name);
            World.s_activeScene = data;
            World.Suspend();
            Building = true;
            try
            {
                World.Guard(World.Builder(name));
            }
            finally
            {
                Building = false;
            }
            Placeholders.FillScene(data.Roots);
            World.Resume();
            if (mode == LoadSceneMode.Additive) World.s_activeScene = previous;
            s_levelLoadTime = World.Time;
            sceneLoaded?.Invoke(new Scene(data), mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, new Scene(data));
        }
    }
}

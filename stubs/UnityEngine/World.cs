// Stand-in for the Unity engine's player loop: one world of objects, scenes and a fixed-step frame loop, driven by the host or a test.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

namespace EngineStub
{
    public class SceneData
    {
        public string Name;
        public int Handle;
        public readonly List<GameObject> Roots = new List<GameObject>();
    }

    /// <summary>The static entry point that drives the engine stand-in: frames, scenes, data folder.</summary>
    public static partial class World
    {
        public const float FrameStep = 1f / 30f;
        public static readonly string[] LayerNames = BuildLayers();
        public static readonly List<Exception> Exceptions = new List<Exception>();
        public static bool EchoLog = true;

        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        private static readonly List<Behaviour> s_startQueue = new List<Behaviour>();
        private static readonly List<(Object obj, float time)> s_destroyQueue = new List<(Object, float)>();
        private static readonly List<GameObject> s_pendingActivation = new List<GameObject>();
        private static readonly Dictionary<string, Action> s_sceneBuilders = new Dictionary<string, Action>();
        private static readonly List<string> s_sceneOrder = new List<string>();
        internal static readonly List<SceneData> s_scenes = new List<SceneData>();
        private static int s_suspend;
        private static readonly List<Action<List<GameObject>>> s_beforeAwake = new List<Action<List<GameObject>>>();
        private static int s_nextSceneHandle;
        internal static SceneData s_activeScene;
        internal static SceneData s_ddolScene;

        /// <summary>Called once per frame after LateUpdate, in registration order (tweens, requests, physics).</summary>
        public static event Action Ticking;
        /// <summary>Called when the world is reset, so each stand-in can clear its own state.</summary>
        public static event Action Resetting;

        public static string DataFolder { get; private set; }
        public static float Time { get; internal set; }
        public static float UnscaledTime { get; internal set; }
        public static int FrameCount { get; internal set; }
        public static bool InFrame { get; private set; }

        private static string[] BuildLayers()
        {
            var names = new string[32];
            for (var i = 0; i < 32; i++) names[i] = "";
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
            return names;
        }

        /// <summary>Destroys everything and starts a fresh world whose saved data lives in <paramref name="dataFolder"/>.</summary>
        public static void Reset(string dataFolder)
        {
            foreach (var go in s_objects.ToArray())
                if (go.m_transform.m_parent == null)
                    DestroyNow(go);
            s_objects.Clear();
            s_behaviours.Clear();
            s_startQueue.Clear();
            s_destroyQueue.Clear();
            s_pendingActivation.Clear();
            s_scenes.Clear();
            s_suspend = 0;
            s_beforeAwake.Clear();
            Coroutines.Clear();
            Invokes.Clear();
            Resetting?.Invoke();
            Exceptions.Clear();
            Time = UnscaledTime = 0;
            FrameCount = 0;
            UnityEngine.Time.timeScale = 1;
            UnityEngine.Random.InitState(1);
            DataFolder = System.IO.Path.GetFullPath(dataFolder);
            System.IO.Directory.CreateDirectory(DataFolder);
            PlayerPrefs.Reload();
            s_ddolScene = new SceneData { Name = "DontDestroyOnLoad", Handle = -1 };
            s_activeScene = new SceneData { Name = "", Handle = ++s_nextSceneHandle };
            s_scenes.Add(s_activeScene);
        }

        /// <summary>Registers the builder that creates the root objects of a scene.</summary>
        public static void RegisterScene(string name, Action builder)
        {
            if (!s_sceneOrder.Contains(name)) s_sceneOrder.Add(name);
            s_sceneBuilders[name] = builder;
        }

        public static IReadOnlyList<string> SceneNames => s_sceneOrder;

        // ---------------- frame loop ----------------

        /// <summary>Runs one frame of <see cref="FrameStep"/> seconds, scaled by Time.timeScale.</summary>
        public static void Step()
        {
            InFrame = true;
            try
            {
                FrameCount++;
                UnscaledTime += FrameStep;
                Time += FrameStep * UnityEngine.Time.timeScale;
                // Physics advances once per frame by the scaled frame step, whereas Unity steps it
                // at a fixed interval that may run several times or not at all in one frame.
                Physics2D.Simulate(FrameStep * UnityEngine.Time.timeScale);
                RunStarts();
                // Update and LateUpdate run in the order the components were added;
                // DefaultExecutionOrder, which Unity also applies to these calls, is used here
                // only when a suspended batch is activated.
                foreach (var b in s_behaviours.ToArray())
                    if (b.m_live && b.m_started && !b.m_destroyed)
                        CallMessage(b, "Update");
                Invokes.Run();
                Coroutines.Run(false);
                foreach (var b in s_behaviours.ToArray())
                    if (b.m_live && b.m_started && !b.m_destroyed)
                        CallMessage(b, "LateUpdate");
                Ticking?.Invoke();
                Coroutines.Run(true);
                // Queued destroys run after the end-of-frame coroutines, whereas Unity finishes
                // delayed destruction before rendering and so before WaitForEndOfFrame resumes.
                ProcessDestroys();
                SceneManager.ProcessLoads();
                UnityEngine.Input.EndFrame();
            }
            finally
            {
                InFrame = false;
            }
        }

        /// <summary>Runs frames until <paramref name="seconds"/> of unscaled time have passed.</summary>
        public static void Run(float seconds)
        {
            var end = UnscaledTime + seconds - FrameStep / 2;
            do Step(); while (UnscaledTime < end);
        }

        /// <summary>Runs frames until the condition holds or the unscaled time limit passes; returns whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 60)
        {
            var end = UnscaledTime + maxSeconds;
            while (!condition())
            {
                if (UnscaledTime >= end) return false;
                Step();
            }
            return true;
        }

        /// <summary>The application goes to the background (true) or comes back (false): OnApplicationPause to every live behaviour.</summary>
        public static void SetPaused(bool paused)
        {
            foreach (var b in s_behaviours.ToArray())
                if (b.m_live && !b.m_destroyed)
                    CallMessage(b, "OnApplicationPause", paused);
        }

        private static void RunStarts()
        {
            for (var guard = 0; guard < 100 && s_startQueue.Count > 0; guard++)
            {
                var batch = s_startQueue.ToArray();
                var any = false;
                foreach (var b in batch)
                {
                    if (b.m_destroyed) { s_startQueue.Remove(b); continue; }
                    if (!b.m_live) continue;
                    s_startQueue.Remove(b);
                    b.m_started = true;
                    any = true;
                    CallMessage(b, "Start");
                }
                if (!any) break;
            }
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (Exception e) { LogException(e); }
        }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        // ---------------- messages ----------------

        private static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Finds a message by name on the most-derived type first, whatever its access.</summary>
        public static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (s_methods.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition);
                if (found != null) break;
            }
            s_methods[key] = found;
            return found;
        }

        /// <summary>Calls a message on an object; returns whether it has one. Exceptions are logged, as the engine does.</summary>
        public static bool CallMessage(object target, string name, object arg = null)
        {
            var m = FindMethod(target.GetType(), name, arg == null ? 0 : 1) ?? (arg == null ? null : FindMethod(target.GetType(), name, 0));
            if (m == null && arg == null) m = FindOptionalArg(target.GetType(), name);
            if (m == null) return false;
            try
            {
                var args = m.GetParameters().Length == 0 ? null : new[] { arg ?? DefaultOf(m.GetParameters()[0].ParameterType) };
                var result = m.Invoke(target, args);
                // Any message that returns IEnumerator is started as a coroutine here, including
                // Update and LateUpdate, which Unity refuses to run as coroutines.
                if (result is IEnumerator routine && target is MonoBehaviour mb)
                    mb.StartCoroutine(routine);
            }
            catch (Exception e)
            {
                LogException(e);
            }
            return true;
        }

        private static MethodInfo FindOptionalArg(Type type, string name)
        {
            var m = FindMethod(type, name, 1);
            return m != null && m.GetParameters()[0].HasDefaultValue ? m : null;
        }

        private static object DefaultOf(Type t) => t.IsValueType ? Activator.CreateInstance(t) : null;

        // ---------------- objects ----------------

        internal static void Register(GameObject go)
        {
            s_objects.Add(go);
            if (Placeholders.CreatingAsset > 0)
            {
                go.m_isAsset = true;
                return;
            }
            go.m_scene = s_activeScene;
            s_activeScene.Roots.Add(go);
        }

        public static IEnumerable<GameObject> LiveObjects() => s_objects.Where(g => !g.m_destroyed && !g.m_isAsset && !IsInAsset(g));

        private static bool IsInAsset(GameObject g) => g.m_transform.root.m_gameObject.m_isAsset;

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in LiveObjects().ToArray())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { yield return go; continue; }
                foreach (var c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour b) || b.m_enabled))
                        yield return c;
            }
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                var root = LiveObjects().FirstOrDefault(g => g.m_transform.m_parent == null && g.name == parts[0] && g.activeInHierarchy);
                var t = root?.m_transform.Find(parts[1]);
                return t != null && t.m_gameObject.activeInHierarchy ? t.m_gameObject : null;
            }
            return LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        internal static Component AddComponent(GameObject go, Type type, int fillDepth)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return go.m_transform;
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("Cannot add component of type " + type.Name);
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && go.GetComponent(r) == null && !r.IsAbstract)
                        AddComponent(go, r, fillDepth);
            // DisallowMultipleComponent is not checked, so a second copy of such a component is
            // added, whereas Unity refuses to add it.
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = go;
            go.m_components.Add(c);
            if (c is Behaviour b) s_behaviours.Add(b);
            if (fillDepth >= 0 && (!SceneManager.Building || Placeholders.CreatingAsset > 0)) Placeholders.Fill(c, fillDepth);
            UpdateComponent(c);
            return c;
        }

        /// <summary>Holds back Awake and OnEnable of new objects until the matching Resume, as a scene load does.</summary>
        public static void Suspend() => s_suspend++;

        public static void Resume(Action<List<GameObject>> beforeAwake = null)
        {
            if (beforeAwake != null) s_beforeAwake.Add(beforeAwake);
            if (--s_suspend > 0) return;
            var pending = s_pendingActivation.Distinct().Where(g => !g.m_destroyed).ToList();
            s_pendingActivation.Clear();
            var hooks = s_beforeAwake.ToArray();
            s_beforeAwake.Clear();
            foreach (var hook in hooks) hook(pending);
            ActivateBatch(pending);
        }

        private static void ActivateBatch(List<GameObject> roots)
        {
            var comps = new List<Behaviour>();
            foreach (var r in roots)
                foreach (var b in r.GetComponentsInChildren<Behaviour>(true))
                    if (!comps.Contains(b)) comps.Add(b);
            var ordered = comps.OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0).ToList();
            foreach (var b in ordered)
                UpdateComponent(b);
        }

        internal static void UpdateActivation(GameObject go)
        {
            if (s_suspend > 0) { s_pendingActivation.Add(go); return; }
            foreach (var c in go.m_components.ToArray())
                UpdateComponent(c);
            foreach (var child in go.m_transform.m_children.ToArray())
                UpdateActivation(child.m_gameObject);
        }

        internal static void UpdateComponent(Component c)
        {
            if (!(c is Behaviour b) || b.m_destroyed || b.m_destroyQueued && !b.m_live) return;
            if (s_suspend > 0) { s_pendingActivation.Add(b.m_gameObject); return; }
            var goActive = b.m_gameObject.activeInHierarchy;
            if (goActive && !b.m_awoken)
            {
                b.m_awoken = true;
                CallMessage(b, "Awake");
                if (b.m_destroyed) return;
                goActive = b.m_gameObject.activeInHierarchy;
            }
            var live = goActive && b.m_enabled;
            if (live && !b.m_live)
            {
                b.m_live = true;
                if (!b.m_started && !b.m_startQueued) { b.m_startQueued = true; s_startQueue.Add(b); }
                CallMessage(b, "OnEnable");
            }
            else if (!live && b.m_live)
            {
                b.m_live = false;
                CallMessage(b, "OnDisable");
                if (!goActive && b is MonoBehaviour mb) Coroutines.StopAll(mb);
            }
        }

        internal static void Reparent(GameObject go, Transform parent)
        {
            var t = go.m_transform;
            var oldScene = t.root.m_gameObject.m_scene ?? s_activeScene;
            if (t.m_parent != null) t.m_parent.m_children.Remove(t);
            else RemoveRoot(go);
            t.m_parent = parent;
            if (parent != null)
            {
                parent.m_children.Add(t);
                go.m_scene = null;
                if (go.m_isAsset && !parent.root.m_gameObject.m_isAsset) go.m_isAsset = false;
            }
            else
            {
                go.m_isAsset = false;
                go.m_scene = oldScene;
                oldScene.Roots.Add(go);
            }
            UpdateActivation(go);
        }

        private static void RemoveRoot(GameObject go)
        {
            go.m_scene?.Roots.Remove(go);
            go.m_scene = null;
        }

        internal static int RootIndex(GameObject go) => go.m_scene?.Roots.IndexOf(go) ?? 0;

        internal static void SetRootIndex(GameObject go, int index)
        {
            var roots = go.m_scene?.Roots;
            if (roots == null) return;
            roots.Remove(go);
            roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), go);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_gameObject;
            if (go == null) return;
            if (go.m_transform.m_parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go.m_isAsset || go.m_scene == s_ddolScene) return;
            RemoveRoot(go);
            go.m_scene = s_ddolScene;
            s_ddolScene.Roots.Add(go);
        }

        // ---------------- destroy ----------------

        internal static void Destroy(Object obj, float t)
        {
            if (!Object.IsAlive(obj) || obj.m_destroyQueued) return;
            if (t <= 0) obj.m_destroyQueued = true;
            s_destroyQueue.Add((obj, Time + t));
        }

        private static void ProcessDestroys()
        {
            foreach (var entry in s_destroyQueue.ToArray())
            {
                if (entry.time > Time + 1e-5f) continue;
                s_destroyQueue.Remove(entry);
                DestroyNow(entry.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    CallMessage(obj, "OnDisable");
                    CallMessage(obj, "OnDestroy");
                    obj.m_destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            var all = go.GetComponentsInChildren<Component>(true);
            foreach (var c in all)
                if (c is Behaviour b && b.m_live)
                {
                    b.m_live = false;
                    CallMessage(b, "OnDisable");
                }
            foreach (var c in all)
                if (c is Behaviour b && b.m_awoken && !b.m_destroyed)
                    CallMessage(b, "OnDestroy");
            foreach (var c in all)
                Kill(c);
            var t = go.m_transform;
            if (t.m_parent != null) t.m_parent.m_children.Remove(t);
            else RemoveRoot(go);
            MarkDestroyed(go);
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (var child in go.m_transform.m_children.ToArray())
                MarkDestroyed(child.m_gameObject);
            go.m_destroyed = true;
            go.m_transform.m_destroyed = true;
            s_objects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                if (b.m_live) { b.m_live = false; CallMessage(b, "OnDisable"); }
                if (b.m_awoken) CallMessage(b, "OnDestroy");
            }
            Kill(c);
            c.m_gameObject.m_components.Remove(c);
        }

        private static void Kill(Component c)
        {
            c.m_destroyed = true;
            if (c is Behaviour b)
            {
                s_behaviours.Remove(b);
                s_startQueue.Remove(b);
                if (b is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    Invokes.Cancel(mb, null);
                }
            }
        }
    }
}

namespace EngineStub
{
    public static partial class World
    {

        internal static SceneData NewScene(string name)
        {
            var data = new SceneData { Name = name, Handle = ++s_nextSceneHandle };
            s_scenes.Add(data);
            return data;
        }

        internal static Action Builder(string name) => s_sceneBuilders[name];

        /// <summary>The scene that holds the objects kept by DontDestroyOnLoad.</summary>
        public static Scene DontDestroyOnLoadScene => new Scene(s_ddolScene);
    }
}

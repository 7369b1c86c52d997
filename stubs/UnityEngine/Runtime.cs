// Stand-in for the Unity engine's runtime services: Time, Application, Debug, PlayerPrefs, Resources, Screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EngineStub;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        private static float s_timeScale = 1;
        public static float time => World.Time;
        public static float unscaledTime => World.UnscaledTime;
        public static float realtimeSinceStartup => World.UnscaledTime;
        public static float timeSinceLevelLoad => World.Time - SceneManagement.SceneManager.s_levelLoadTime;
        public static float deltaTime => World.InFrame ? World.FrameStep * s_timeScale : 0;
        public static float unscaledDeltaTime => World.InFrame ? World.FrameStep : 0;
        public static int frameCount => World.FrameCount;
        public static float timeScale { get { return s_timeScale; } set { s_timeScale = Math.Max(0, value); } }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        /// <summary>
        /// Starts at 30, where Unity's default of -1 leaves the frame rate to the platform.
        /// </summary>
        public static int targetFrameRate { get; set; } = 30;
        /// <summary>
        /// Always reports Android, whatever machine runs the code.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;

        public static string persistentDataPath
        {
            get
            {
                var p = Path.Combine(World.DataFolder, "persistent");
                Directory.CreateDirectory(p);
                return p;
            }
        }

        /// <summary>The URLs the game asked to open, in order (there is no browser here).</summary>
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested { get; internal set; }

        public static void OpenURL(string url)
        {
            OpenedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            // Only logs and raises QuitRequested, so nothing stops, where Unity ends the player.
            Debug.Log("Application.Quit");
            QuitRequested = true;
        }

        internal static void RaiseLog(string condition, string stack, LogType type)
        {
            logMessageReceived?.Invoke(condition, stack, type);
            logMessageReceivedThreaded?.Invoke(condition, stack, type);
        }
    }

    public static class Debug
    {
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception e) => Write(LogType.Exception, e.GetType().Name + ": " + e.Message, e.StackTrace);
        /// <summary>
        /// Draws nothing, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        /// <summary>Every line logged since the world started: the log a test reads.</summary>
        public static readonly List<string> History = new List<string>();

        private static void Write(LogType type, object message, string stack = "")
        {
            var text = message?.ToString() ?? "Null";
            var line = type == LogType.Log ? text : "[" + type + "] " + text;
            History.Add(line);
            if (World.EchoLog) Console.WriteLine(line + (type == LogType.Exception ? "\n" + stack : ""));
            Application.RaiseLog(text, stack ?? "", type);
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_values = new Dictionary<string, object>();

        private static string FilePath => Path.Combine(World.DataFolder, "PlayerPrefs.json");

        internal static void Reload()
        {
            s_values = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }

        public static void SetInt(string key, int value) { s_values[key] = (long)value; Save(); }
        public static void SetString(string key, string value) { s_values[key] = value; Save(); }
        public static int GetInt(string key, int defaultValue = 0) => s_values.TryGetValue(key, out var v) && (v is long || v is double) ? Convert.ToInt32(v) : defaultValue;
        public static string GetString(string key, string defaultValue = "") => s_values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => s_values.ContainsKey(key);
        public static void DeleteKey(string key) { s_values.Remove(key); Save(); }

        /// <summary>Writes through on every change, so a restart of the host finds the values.</summary>
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_values, Formatting.Indented));
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF');
        public override string ToString() => text;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        static Resources()
        {
            World.Resetting += () => s_cache.Clear();
        }

        /// <summary>The folder of src/Resources, copied beside the game's assembly.</summary>
        public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                var text = LoadText(path);
                if (text != null || type == typeof(TextAsset)) return text;
                type = typeof(GameObject);
            }
            // Any path gives the single per-type placeholder asset, so two paths never yield
            // different assets.
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return type.IsAbstract ? null : Placeholders.Asset(type);
            var key = path + "|" + (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) ? "prefab" : type.FullName);
            s_cache.TryGetValue(key, out var cached);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = cached as GameObject;
                if (!go)
                {
                    // A path with no file still yields a blank prefab, where Resources.Load in
                    // Unity gives null for a missing asset.
                    go = Placeholders.Prefab(Path.GetFileName(path), null);
                    s_cache[key] = go;
                }
                if (type == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
                var c = go.GetComponent(type);
                if (c == null && !type.IsAbstract && !type.IsInterface)
                    c = Placeholders.AddToPrefab(go, type);
                return c;
            }
            if (cached) return cached;
            if (type.IsAbstract) return null;
            var art = (Object)Activator.CreateInstance(type, true);
            art.name = Path.GetFileName(path);
            s_cache[key] = art;
            return art;
        }

        /// <summary>
        /// Does nothing, where Unity frees the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object o) { }

        private static TextAsset LoadText(string path)
        {
            foreach (var ext in new[] { ".json", ".txt", ".bytes", "" })
            {
                var file = Path.Combine(Folder, path + ext);
                if (File.Exists(file))
                    return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920, where Unity reports the real display size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
        public static Rect safeArea => new Rect(0, 0, width, height);
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
    }
}

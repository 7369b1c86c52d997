using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using EngineStub;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The host's commands, one a line: tree, click, call, drag, type, key, pause, resume, wait, quit. PATH matches the end of an
    /// object's path, e.g. `Popup(Clone)/Window/Ok`; a name may pick one of its same-named siblings, `MissionHex(Clone)#2`.
    /// </summary>
    public sealed class Commands
    {
        public bool Quit { get; private set; }

        public string Execute(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 2);
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (parts[0])
                {
                    case "tree":
                        return Tree(rest);
                    case "click":
                        return Act(Ui.Click(Find(rest)) ? "" : "nothing handled the tap on " + rest);
                    case "call":
                        return Act(Call(rest));
                    case "drag":
                        var ends = rest.Split(' ');
                        var hold = ends.Length > 2 ? float.Parse(ends[2], CultureInfo.InvariantCulture) : 0;
                        return Act(Ui.Drag(Find(ends[0]), Find(ends[1]), 0.5f, hold) ? "" : "nothing handled the drag");
                    case "type":
                        var pathText = rest.Split(new[] { ' ' }, 2);
                        return Act(Ui.Type(Find(pathText[0]), pathText.Length > 1 ? pathText[1] : "") ? "" : "no input field at " + pathText[0]);
                    case "key":
                        UnityEngine.Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                        World.Step();
                        return Act("");
                    case "pause":
                    case "resume":
                        World.SetPaused(parts[0] == "pause");
                        return Act("");
                    case "wait":
                        World.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                        return Done("");
                    case "quit":
                        Quit = true;
                        return "";
                    default:
                        return "unknown command: " + parts[0];
                }
            }
            catch (ArgumentException e)
            {
                return e.Message;
            }
        }

        private string Act(string result)
        {
            World.Step();
            return Done(result);
        }

        private string Done(string result)
        {
            if (Application.QuitRequested) Quit = true;
            return result;
        }

        /// <summary>
        /// The active object whose path ends with <paramref name="path"/>; the first in tree order. A name followed by #N
        /// matches only the Nth of the active siblings of that name (counted from 1), as `tree` numbers them.
        /// </summary>
        public static GameObject Find(string path)
        {
            var go = FindAll(path).FirstOrDefault();
            if (go == null) throw new ArgumentException("no active object at " + path);
            return go;
        }

        public static IEnumerable<GameObject> FindAll(string path)
        {
            var want = path.Trim('/').Split('/');
            foreach (var scene in AllScenes())
                foreach (var root in scene.GetRootGameObjects())
                    foreach (var go in Walk(root))
                        if (EndsWith(go, want))
                            yield return go;
        }

        private static IEnumerable<UnityEngine.SceneManagement.Scene> AllScenes()
        {
            for (var i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
                yield return UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
            yield return World.DontDestroyOnLoadScene;
        }

        private static IEnumerable<GameObject> Walk(GameObject go)
        {
            if (!go.activeSelf) yield break;
            yield return go;
            foreach (Transform child in go.transform)
                foreach (var g in Walk(child.gameObject))
                    yield return g;
        }

        private static bool EndsWith(GameObject go, string[] want)
        {
            var t = go.transform;
            for (var i = want.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != want[i] && !(want[i].StartsWith(t.name + "#") && Label(t.gameObject) == want[i])) return false;
            return true;
        }

        /// <summary>The object's name, followed by #N when active siblings share it: the Nth of them, counted from 1.</summary>
        private static string Label(GameObject go)
        {
            var siblings = go.transform.parent != null
                ? go.transform.parent.Cast<Transform>().Select(t => t.gameObject)
                : go.scene.GetRootGameObjects();
            var same = siblings.Where(g => g.activeSelf && g.name == go.name).ToList();
            return same.Count > 1 ? go.name + "#" + (same.IndexOf(go) + 1) : go.name;
        }

        private static string Tree(string path)
        {
            var sb = new StringBuilder();
            if (path.Length > 0)
            {
                Dump(Find(path), 0, sb);
                return sb.ToString().TrimEnd();
            }
            foreach (var scene in AllScenes())
            {
                var roots = scene.GetRootGameObjects().Where(g => g.activeSelf).ToArray();
                if (roots.Length == 0) continue;
                sb.AppendLine("[" + scene.name + "]");
                foreach (var root in roots) Dump(root, 1, sb);
            }
            return sb.ToString().TrimEnd();
        }

        private static void Dump(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeSelf) return;
            sb.Append(' ', depth * 2).Append(Label(go));
            foreach (var c in go.GetComponents<Component>())
            {
                var text = Ui.Describe(c);
                if (text != null) sb.Append("  ").Append(text);
            }
            sb.AppendLine();
            foreach (Transform child in go.transform) Dump(child.gameObject, depth + 1, sb);
        }

        private static string Call(string rest)
        {
            // call PATH Component.Method [ARG]
            var parts = rest.Split(new[] { ' ' }, 3);
            var go = Find(parts[0]);
            var dot = parts[1].LastIndexOf('.');
            var typeName = parts[1].Substring(0, dot);
            var methodName = parts[1].Substring(dot + 1);
            var component = go.GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == typeName || c.GetType().FullName == typeName);
            if (component == null) return "no " + typeName + " on " + parts[0];
            var argc = parts.Length > 2 ? 1 : 0;
            var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == argc);
            if (method == null) return "no public " + methodName + " with " + argc + " argument(s) on " + typeName;
            object[] args;
            try
            {
                args = argc == 0 ? null : new[] { Convert(parts[2], method.GetParameters()[0].ParameterType) };
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return "can't pass \"" + parts[2] + "\" to " + methodName + ": it takes a " + method.GetParameters()[0].ParameterType.Name;
            }
            try
            {
                method.Invoke(component, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return "";
        }

        private static object Convert(string value, Type type)
        {
            if (type.IsEnum) return Enum.Parse(type, value, true);
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}

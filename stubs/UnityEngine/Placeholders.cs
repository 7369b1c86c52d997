// Stand-in for the scene and prefab content that is not written: blank placeholders for the references Unity would serialize.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EngineStub
{
    /// <summary>
    /// Fills each null serialized field of a new component: an object of the game's own type that the loaded scenes
    /// hold, else a blank child (or a detached prefab when the field's name says prefab or template), else blank art.
    /// </summary>
    public static class Placeholders
    {
        public const int MaxDepth = 3;
        internal static int CreatingAsset;
        private static readonly Dictionary<Type, ScriptableObject> s_assets = new Dictionary<Type, ScriptableObject>();

        static Placeholders()
        {
            World.Resetting += () => s_assets.Clear();
        }

        public static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            var t = f.FieldType;
            return IsSerializableType(t);
        }

        private static bool IsSerializableType(Type t)
        {
            // Through this recursion an array or list whose elements are themselves arrays or
            // lists still counts as serialized, which Unity does not do.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsSerializable;
            return IsSerializableClass(t);
        }

        internal static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t)
            && !typeof(Object).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"));

        /// <summary>The one instance per type of a ScriptableObject asset, as Resources.Load and serialized fields see it.</summary>
        public static ScriptableObject Asset(Type type)
        {
            // Every request for a type shares one instance whatever the path, and a destroyed
            // instance is replaced by a fresh one.
            if (!s_assets.TryGetValue(type, out var so) || !so)
                s_assets[type] = so = ScriptableObject.CreateInstance(type);
            return so;
        }

        internal static void Fill(Component c, int depth)
        {
            if (!World.IsStubType(c.GetType())) FillFields(c, c.m_gameObject, depth);
        }

        internal static void FillSerializable(object o, int depth)
        {
            if (!World.IsStubType(o.GetType())) FillFields(o, null, depth);
        }

        private static void FillFields(object target, GameObject owner, int depth)
        {
            for (var t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null && !(f.GetValue(target) is Object o && !o)) continue;
                    var value = Make(f.FieldType, f.Name, owner, depth);
                    if (value != null) f.SetValue(target, value);
                }
        }

        /// <summary>The field name as an object name: "m_okButton" gives "OkButton".</summary>
        public static string ObjectName(string field)
        {
            var n = field;
            if (n.StartsWith("m_")) n = n.Substring(2);
            n = n.TrimStart('_');
            var lt = n.IndexOf('<');
            if (lt >= 0) n = n.Substring(lt + 1, n.IndexOf('>') - lt - 1);
            return n.Length == 0 ? field : char.ToUpperInvariant(n[0]) + n.Substring(1);
        }

        private static object Make(Type type, string field, GameObject owner, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (!typeof(Object).IsAssignableFrom(type))
            {
                if (!IsSerializableClass(type) || depth >= MaxDepth || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
                var o = Activator.CreateInstance(type, true);
                if (!World.IsStubType(type)) FillFields(o, owner, depth + 1);
                return o;
            }
            var name = ObjectName(field);
            var lower = field.ToLowerInvariant();
            var isPrefab = lower.Contains("prefab") || lower.Contains("template");
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return type.IsAbstract ? null : Asset(type);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (typeof(Component).IsAssignableFrom(type) && !World.IsStubType(type) && !isPrefab)
                {
                    var existing = World.FindObjects(type, true).FirstOrDefault();
                    if (existing != null) return existing;
                }
                if (depth >= MaxDepth || owner == null && !isPrefab) return null;
                if (type != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(type) && (type.IsAbstract || type.IsInterface)) return null;
                return isPrefab ? Prefab(type, name, depth + 1) : Child(type, name, owner, depth + 1);
            }
            if (type.IsAbstract) return null;
            var art = (Object)Activator.CreateInstance(type, true);
            art.name = name;
            return art;
        }

        private static object Child(Type type, string name, GameObject owner, int depth)
        {
            var go = new GameObject(name);
            var asset = owner.m_isAsset || owner.m_transform.root.m_gameObject.m_isAsset;
            go.m_transform.SetParent(owner.m_transform, false);
            if (asset) go.m_isAsset = false;
            return Attach(go, type, depth);
        }

        /// <summary>A detached blank prefab carrying the given component type, which Instantiate copies.</summary>
        public static GameObject Prefab(string name, Type component)
        {
            var r = Prefab(component ?? typeof(GameObject), name, 0);
            return r as GameObject ?? ((Component)r).m_gameObject;
        }

        private static object Prefab(Type type, string name, int depth)
        {
            CreatingAsset++;
            try
            {
                var go = new GameObject(name);
                return Attach(go, type, depth);
            }
            finally
            {
                CreatingAsset--;
            }
        }

        internal static Component AddToPrefab(GameObject prefab, Type type)
        {
            CreatingAsset++;
            try { return World.AddComponent(prefab, type, 0); }
            finally { CreatingAsset--; }
        }

        private static object Attach(GameObject go, Type type, int depth)
        {
            if (type == typeof(GameObject)) return go;
            if (typeof(Transform).IsAssignableFrom(type)) return go.m_transform;
            return World.AddComponent(go, type, depth);
        }

        /// <summary>Fills the components of objects that a scene builder made, once all its roots exist.</summary>
        internal static void FillScene(IEnumerable<GameObject> roots)
        {
            foreach (var root in roots.ToArray())
                foreach (var c in root.GetComponentsInChildren<Component>(true))
                    Fill(c, 0);
        }
    }
}

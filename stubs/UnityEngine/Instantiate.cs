// Stand-in for the Unity engine's Instantiate: copies a hierarchy field by field, remapping references into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EngineStub
{
    public static partial class World
    {
        /// <summary>
        /// Clones <paramref name="original"/>; <paramref name="beforeAwake"/> runs on the copy before its Awake
        /// (the injection hook of the container stand-in).
        /// </summary>
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation, Action<GameObject> beforeAwake)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.m_gameObject;
            if (sourceGo == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>();
            Suspend();
            GameObject clone;
            try
            {
                clone = CloneObjects(sourceGo, map);
                clone.name = sourceGo.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component src && !(src is Transform))
                        CopyFields(src, pair.Value, map, IsStubType(src.GetType()));
                if (parent != null) clone.m_transform.SetParent(parent, worldPositionStays && position == null);
                if (position != null) clone.m_transform.position = position.Value;
                if (rotation != null) clone.m_transform.rotation = rotation.Value;
            }
            catch
            {
                s_suspend--;
                throw;
            }
            UpdateActivation(clone);
            Resume(_ => beforeAwake?.Invoke(clone));
            return original is GameObject ? clone : (Object)map[original];
        }

        private static GameObject CloneObjects(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go.m_activeSelf = src.m_activeSelf;
            map[src] = go;
            map[src.m_transform] = go.m_transform;
            var st = src.m_transform;
            var dt = go.m_transform;
            dt.m_localPosition = st.m_localPosition;
            dt.m_localRotation = st.m_localRotation;
            dt.m_localScale = st.m_localScale;
            if (st is RectTransform sr)
            {
                dt.anchorMin = sr.anchorMin;
                dt.anchorMax = sr.anchorMax;
                dt.pivot = sr.pivot;
                dt.sizeDelta = sr.sizeDelta;
            }
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_gameObject = go;
                go.m_components.Add(nc);
                if (nc is Behaviour nb)
                {
                    nb.m_enabled = ((Behaviour)c).m_enabled;
                    s_behaviours.Add(nb);
                }
                map[c] = nc;
            }
            foreach (var child in st.m_children)
            {
                if (child.m_gameObject.m_destroyed) continue;
                var cc = CloneObjects(child.m_gameObject, map);
                RemoveRoot(cc);
                cc.m_transform.m_parent = dt;
                dt.m_children.Add(cc.m_transform);
            }
            return go;
        }

        internal static bool IsStubType(Type t) => t.Assembly == typeof(World).Assembly;

        /// <summary>Copies the fields that the engine would serialize; a stand-in's own type copies all but [NonSerialized].</summary>
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, bool allFields)
        {
            for (var t = src.GetType(); t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                var stub = IsStubType(t);
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !stub) continue;
                    if (!(stub && allFields) && !Placeholders.IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, stub && allFields, f.FieldType));
                }
            }
        }

        private static object CopyValue(object v, Dictionary<object, object> map, bool allFields, Type declared)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || v is string || v is Delegate) return v;
            // Structs are returned whole, so a List or class inside a struct field stays shared
            // between the original and the copy; Unity gives the copy its own when it serializes
            // the struct.
            if (type.IsValueType) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (var i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, allFields, type.GetElementType()), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, allFields, type.GetGenericArguments()[0]));
                return nl;
            }
            if (!allFields && !Placeholders.IsSerializableClass(type)) return null;
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return v;
            var copy = Activator.CreateInstance(type, true);
            CopyFields(v, copy, map, allFields || IsStubType(type));
            return copy;
        }
    }
}

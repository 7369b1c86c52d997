// Stand-in for Zenject's DiContainer and IInstantiator: bindings, resolution, [Inject] and instantiation before Awake.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using EngineStub;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    /// <summary>Creates objects through a container, so that what it makes is injected before its Awake.</summary>
    public interface IInstantiator
    {
        /// <summary>
        /// This stub has only three of Zenject's IInstantiator methods, and none of them takes the
        /// extra arguments that Zenject's overloads accept.
        /// </summary>
        GameObject InstantiatePrefab(Object prefab, Transform parentTransform);
        T InstantiatePrefabForComponent<T>(Object prefab);
        T InstantiateComponent<T>(GameObject gameObject) where T : Component;
    }

    /// <summary>
    /// A container of bindings with an optional parent: a lookup asks this container first, then its parents.
    /// Each container answers DiContainer and IInstantiator with itself.
    /// </summary>
    public class DiContainer : IInstantiator
    {
        private const int MaxDepth = 100;

        private static readonly ConditionalWeakTable<object, object> s_injected = new ConditionalWeakTable<object, object>();
        private static readonly Dictionary<Type, InjectInfo> s_infos = new Dictionary<Type, InjectInfo>();
        private static readonly List<string> s_path = new List<string>();
        private static readonly HashSet<Binding> s_inProgress = new HashSet<Binding>();

        private readonly DiContainer m_parent;
        private readonly List<Binding> m_bindings = new List<Binding>();
        private readonly Dictionary<object, object> m_singletons = new Dictionary<object, object>();

        static DiContainer()
        {
            World.Resetting += () =>
            {
                s_injected.Clear();
                s_path.Clear();
                s_inProgress.Clear();
            };
        }

        public DiContainer() : this(null) { }

        public DiContainer(DiContainer parent)
        {
            m_parent = parent;
            m_bindings.Add(new Binding
            {
                Container = this,
                Contracts = new[] { typeof(DiContainer), typeof(IInstantiator) },
                Concrete = typeof(DiContainer),
                Source = BindSource.Instance,
                Instance = this,
            });
        }

        /// <summary>Where new game objects go when no parent is given (the ProjectContext's own object, or the scene root).</summary>
        internal Transform DefaultParent { get; set; }

        // ---------------- binding ----------------

        public ConcreteIdBinder Bind<TContract>()
        {
            // Only the generic Bind exists in this stub; Zenject also has Bind(Type),
            // BindInstance, BindFactory and more.
            return new ConcreteIdBinder(AddBinding(new[] { typeof(TContract) }, typeof(TContract)));
        }

        /// <summary>Binds the type under its own name and under every interface it implements.</summary>
        public FromBinder BindInterfacesAndSelfTo<T>()
        {
            var contracts = typeof(T).GetInterfaces().Concat(new[] { typeof(T) }).ToArray();
            return new FromBinder(AddBinding(contracts, typeof(T)));
        }

        private Binding AddBinding(Type[] contracts, Type concrete)
        {
            var binding = new Binding { Container = this, Contracts = contracts, Concrete = concrete, Source = BindSource.New };
            m_bindings.Add(binding);
            return binding;
        }

        // ---------------- resolving ----------------

        public T Resolve<T>()
        {
            return (T)Resolve(typeof(T), null, false, "Resolve<" + PrettyName(typeof(T)) + ">()");
        }

        /// <summary>
        /// A List&lt;T&gt; contract is looked up here as a type of its own, so it only matches a
        /// binding made for List&lt;T&gt;, while Zenject fills such a list with every object bound
        /// to T.
        /// </summary>
        internal object Resolve(Type contract, object id, bool optional, string requester)
        {
            List<Binding> matches = null;
            for (var c = this; c != null && (matches == null || matches.Count == 0); c = c.m_parent)
                matches = c.m_bindings.Where(b => b.Answers(contract, id)).ToList();
            if (matches.Count == 0)
            {
                if (optional) return null;
                throw new ZenjectException("Unable to resolve '" + PrettyName(contract) + "'" + IdText(id) + " for " + requester
                    + ": nothing is bound to it in this container or its parents." + GraphText());
            }
            if (matches.Count > 1)
                throw new ZenjectException("Found " + matches.Count + " bindings for '" + PrettyName(contract) + "'" + IdText(id) + " when one was expected, for "
                    + requester + ": " + string.Join(", ", matches) + "." + GraphText());
            return matches[0].Container.Provide(matches[0]);
        }

        private static string IdText(object id) => id == null ? "" : " with id '" + id + "'";

        private static string GraphText() => s_path.Count == 0 ? "" : " Object graph: " + string.Join(" -> ", s_path) + ".";

        private static object SingletonKey(Binding b) => (b.Concrete, b.Source, (object)b.Prefab ?? b.ResourcePath);

        /// <summary>Gives the object of a binding of this container, making and injecting it if its scope asks for that.</summary>
        private object Provide(Binding b)
        {
            if (b.Source == BindSource.Instance)
            {
                LazyInject(b.Instance);
                return b.Instance;
            }
            var key = b.Scope == BindScope.Single ? SingletonKey(b) : null;
            if (key != null && m_singletons.TryGetValue(key, out var existing)) return existing;
            if (s_inProgress.Contains(b) || s_path.Count > MaxDepth)
                throw new ZenjectException("Circular dependency while making '" + PrettyName(b.Concrete) + "'." + GraphText());
            s_inProgress.Add(b);
            s_path.Add(PrettyName(b.Concrete));
            try
            {
                switch (b.Source)
                {
                    case BindSource.New:
                        return MakeNew(b.Concrete, key);
                    case BindSource.NewComponentOnNewGameObject:
                        return MakeComponentOnNewGameObject(b, key);
                    default:
                        return MakeComponentInNewPrefab(b, key);
                }
            }
            finally
            {
                s_path.RemoveAt(s_path.Count - 1);
                s_inProgress.Remove(b);
            }
        }

        private object MakeNew(Type type, object singletonKey)
        {
            if (typeof(Object).IsAssignableFrom(type))
                throw new ZenjectException("'" + PrettyName(type) + "' is a Unity object and cannot be made with new: bind it FromInstance, FromNewComponentOnNewGameObject or FromComponentInNewPrefab." + GraphText());
            if (type.IsAbstract || type.IsInterface)
                throw new ZenjectException("'" + PrettyName(type) + "' is abstract: bind it to a concrete type or an instance." + GraphText());
            var ctor = ChooseConstructor(type);
            if (ctor == null)
                throw new ZenjectException("'" + PrettyName(type) + "' has no constructor the container can use." + GraphText());
            var args = ctor.GetParameters().Select(p => ResolveParameter(p, "constructor of " + PrettyName(type))).ToArray();
            object obj;
            try
            {
                obj = ctor.Invoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (singletonKey != null) m_singletons[singletonKey] = obj;
            InjectMembers(obj);
            return obj;
        }

        private static ConstructorInfo ChooseConstructor(Type type)
        {
            var all = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var marked = all.Where(c => c.IsDefined(typeof(InjectAttribute), false)).ToArray();
            if (marked.Length == 1) return marked[0];
            if (marked.Length > 1) throw new ZenjectException("'" + PrettyName(type) + "' has more than one [Inject] constructor.");
            var pub = all.Where(c => c.IsPublic).ToArray();
            if (pub.Length == 1) return pub[0];
            var pool = pub.Length > 0 ? pub : all;
            return pool.OrderBy(c => c.GetParameters().Length).FirstOrDefault();
        }

        private object ResolveParameter(ParameterInfo p, string requester)
        {
            var attr = p.GetCustomAttribute<InjectAttribute>();
            var optional = attr != null && attr.Optional || p.HasDefaultValue;
            var value = Resolve(p.ParameterType, attr?.Id, optional, "parameter '" + p.Name + "' of the " + requester);
            if (value == null && p.HasDefaultValue) return p.DefaultValue;
            return value;
        }

        private object MakeComponentOnNewGameObject(Binding b, object singletonKey)
        {
            World.Suspend();
            try
            {
                var go = new GameObject(b.GameObjectName ?? b.Concrete.Name);
                if (DefaultParent != null) go.transform.SetParent(DefaultParent, false);
                var component = go.AddComponent(b.Concrete);
                if (singletonKey != null) m_singletons[singletonKey] = component;
                InjectGameObject(go);
                return component;
            }
            finally
            {
                World.Resume();
            }
        }

        private object MakeComponentInNewPrefab(Binding b, object singletonKey)
        {
            var prefab = b.Prefab;
            if (b.Source == BindSource.ComponentInNewPrefabResource)
            {
                prefab = Resources.Load(b.ResourcePath, b.Concrete);
                if (!prefab)
                    throw new ZenjectException("No prefab with a '" + PrettyName(b.Concrete) + "' at Resources path '" + b.ResourcePath + "'." + GraphText());
            }
            object component = null;
            InstantiateInjected(prefab, null, b.GameObjectName, go =>
            {
                component = go.GetComponentsInChildren(b.Concrete, true).FirstOrDefault();
                if (component == null)
                    throw new ZenjectException("The prefab '" + prefab.name + "' has no '" + PrettyName(b.Concrete) + "' component." + GraphText());
                if (singletonKey != null) m_singletons[singletonKey] = component;
            });
            return component;
        }

        // ---------------- lifetime ----------------

        /// <summary>Makes the objects of the bindings marked NonLazy, in bind order.</summary>
        internal void ResolveNonLazy()
        {
            foreach (var b in m_bindings.ToArray())
                if (b.IsNonLazy)
                    Provide(b);
        }

        /// <summary>Calls Initialize once on each object that this container binds as IInitializable, in bind order.</summary>
        internal void InitializeAll()
        {
            var done = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (var b in m_bindings.ToArray())
                if (b.Answers(typeof(IInitializable), null) && Provide(b) is IInitializable init && done.Add(init))
                    init.Initialize();
        }

        /// <summary>Disposes the existing objects that this container binds as IDisposable, in reverse bind order.</summary>
        internal void DisposeAll()
        {
            var done = new HashSet<object>(ReferenceEqualityComparer.Instance);
            foreach (var b in m_bindings.ToArray().Reverse())
            {
                if (!b.Answers(typeof(IDisposable), null)) continue;
                object obj = null;
                if (b.Source == BindSource.Instance) obj = b.Instance;
                else if (b.Scope == BindScope.Single) m_singletons.TryGetValue(SingletonKey(b), out obj);
                if (obj is IDisposable d && done.Add(d))
                {
                    try { d.Dispose(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }

        // ---------------- injection ----------------

        /// <summary>Fills the [Inject] fields, properties and methods of an existing object.</summary>
        public void Inject(object injectable)
        {
            if (injectable == null) throw new ZenjectException("Inject was given null.");
            InjectMembers(injectable);
        }

        private void LazyInject(object obj)
        {
            if (obj != null && !IsInjected(obj) && !Info(obj.GetType()).IsEmpty) InjectMembers(obj);
        }

        private static bool IsInjected(object obj) => s_injected.TryGetValue(obj, out _);

        /// <summary>Injects each MonoBehaviour in the hierarchy (inactive ones too) that no container has injected yet.</summary>
        internal void InjectGameObject(GameObject root)
        {
            foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true))
                LazyInject(mb);
        }

        private void InjectMembers(object target)
        {
            s_injected.AddOrUpdate(target, null);
            var info = Info(target.GetType());
            var owner = PrettyName(target.GetType());
            foreach (var f in info.Fields)
            {
                var attr = f.GetCustomAttribute<InjectAttribute>();
                var value = Resolve(f.FieldType, attr.Id, attr.Optional, "field '" + f.Name + "' of " + owner);
                if (value != null || !attr.Optional) f.SetValue(target, value);
            }
            foreach (var p in info.Properties)
            {
                var attr = p.GetCustomAttribute<InjectAttribute>();
                var value = Resolve(p.PropertyType, attr.Id, attr.Optional, "property '" + p.Name + "' of " + owner);
                if (value == null && attr.Optional) continue;
                var setter = p.GetSetMethod(true);
                if (setter != null) setter.Invoke(target, new[] { value });
                else p.DeclaringType.GetField("<" + p.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(target, value);
            }
            foreach (var m in info.Methods)
            {
                var args = m.GetParameters().Select(p => ResolveParameter(p, "[Inject] method " + owner + "." + m.Name)).ToArray();
                try
                {
                    m.Invoke(target, args);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        private sealed class InjectInfo
        {
            public readonly List<FieldInfo> Fields = new List<FieldInfo>();
            public readonly List<PropertyInfo> Properties = new List<PropertyInfo>();
            public readonly List<MethodInfo> Methods = new List<MethodInfo>();
            public bool IsEmpty => Fields.Count == 0 && Properties.Count == 0 && Methods.Count == 0;
        }

        /// <summary>The [Inject] members of a type, base classes first.</summary>
        private static InjectInfo Info(Type type)
        {
            if (s_infos.TryGetValue(type, out var info)) return info;
            info = new InjectInfo();
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var t in chain)
            {
                info.Fields.AddRange(t.GetFields(flags).Where(f => f.IsDefined(typeof(InjectAttribute), false)));
                info.Properties.AddRange(t.GetProperties(flags).Where(p => p.IsDefined(typeof(InjectAttribute), false)));
                info.Methods.AddRange(t.GetMethods(flags).Where(m => m.IsDefined(typeof(InjectAttribute), false)));
            }
            s_infos[type] = info;
            return info;
        }

        // ---------------- instantiation ----------------

        /// <summary>Clones a prefab (under the given parent, else the container's default one) and injects the clone before its Awake.</summary>
        public GameObject InstantiatePrefab(Object prefab, Transform parentTransform)
        {
            return InstantiateInjected(prefab, parentTransform, null, null);
        }

        /// <summary>Clones a prefab, injects it before its Awake and returns its <typeparamref name="T"/> component.</summary>
        public T InstantiatePrefabForComponent<T>(Object prefab)
        {
            object found = null;
            InstantiateInjected(prefab, null, null, go =>
            {
                found = go.GetComponentsInChildren(typeof(T), true).FirstOrDefault();
                if (found == null)
                    throw new ZenjectException("The prefab '" + prefab.name + "' has no '" + PrettyName(typeof(T)) + "' component.");
            });
            return (T)found;
        }

        /// <summary>Adds a component to an existing object and injects it before its Awake.</summary>
        public T InstantiateComponent<T>(GameObject gameObject) where T : Component
        {
            if (!gameObject) throw new ZenjectException("InstantiateComponent<" + PrettyName(typeof(T)) + "> was given a null game object.");
            World.Suspend();
            try
            {
                var component = gameObject.AddComponent<T>();
                LazyInject(component);
                return component;
            }
            finally
            {
                World.Resume();
            }
        }

        /// <summary>
        /// Clones inside a suspension of Awake, so the injection of the whole clone comes first even when the clone is
        /// made while a scene is being built (where the engine's own beforeAwake hook would wait for the outer resume).
        /// </summary>
        private GameObject InstantiateInjected(Object prefab, Transform parent, string name, Action<GameObject> found)
        {
            if (!prefab) throw new ZenjectException("Cannot instantiate a null prefab." + GraphText());
            if (!(prefab is GameObject) && !(prefab is Component))
                throw new ZenjectException("'" + prefab.name + "' is not a prefab (a GameObject or a component)." + GraphText());
            World.Suspend();
            try
            {
                var clone = World.Instantiate(prefab, parent != null ? parent : DefaultParent, false, null, null, null);
                var go = clone as GameObject ?? ((Component)clone).gameObject;
                // Queues the clone's wake-up: World.Instantiate does so only when it reparents the clone.
                World.UpdateActivation(go);
                if (name != null) go.name = name;
                found?.Invoke(go);
                InjectGameObject(go);
                return go;
            }
            finally
            {
                World.Resume();
            }
        }

        internal static string PrettyName(Type t)
        {
            if (t == null) return "null";
            if (!t.IsGenericType) return t.Name;
            var n = t.Name;
            var tick = n.IndexOf('`');
            return (tick >= 0 ? n.Substring(0, tick) : n) + "<" + string.Join(", ", t.GetGenericArguments().Select(PrettyName)) + ">";
        }
    }
}

// Stand-in for Zenject's fluent bind chain: each step records what the installer asks on one binding.
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    internal enum BindSource { New, Instance, NewComponentOnNewGameObject, ComponentInNewPrefab, ComponentInNewPrefabResource }

    internal enum BindScope { Transient, Single }

    /// <summary>One binding: the contracts it answers, how the object is made and how long it lives.</summary>
    internal sealed class Binding
    {
        public DiContainer Container;
        public Type[] Contracts;
        public Type Concrete;
        public object Id;
        public BindSource Source;
        public object Instance;
        public Object Prefab;
        public string ResourcePath;
        public string GameObjectName;
        public BindScope Scope;
        public bool IsNonLazy;

        public bool Answers(Type contract, object id) => Array.IndexOf(Contracts, contract) >= 0 && Equals(Id, id);

        public override string ToString() => DiContainer.PrettyName(Concrete) + " (" + Source + (Scope == BindScope.Single ? ", AsSingle" : "") + ")";
    }

    public class NonLazyBinder
    {
        internal readonly Binding m_binding;

        internal NonLazyBinder(Binding binding)
        {
            m_binding = binding;
        }

        /// <summary>The object is made as soon as the container has installed, not when first asked for.</summary>
        public void NonLazy()
        {
            m_binding.IsNonLazy = true;
        }
    }

    public class ScopeNonLazyBinder : NonLazyBinder
    {
        internal ScopeNonLazyBinder(Binding binding) : base(binding) { }

        /// <summary>One object for this concrete type and source in this container.</summary>
        public NonLazyBinder AsSingle()
        {
            m_binding.Scope = BindScope.Single;
            return new NonLazyBinder(m_binding);
        }
    }

    public class NameScopeNonLazyBinder : ScopeNonLazyBinder
    {
        internal NameScopeNonLazyBinder(Binding binding) : base(binding) { }

        public ScopeNonLazyBinder WithGameObjectName(string gameObjectName)
        {
            m_binding.GameObjectName = gameObjectName;
            return new ScopeNonLazyBinder(m_binding);
        }
    }

    /// <summary>
    /// FromBinder offers only four sources in this stub; Zenject's also has FromMethod,
    /// FromResolve, FromComponentInHierarchy and others.
    /// </summary>
    public class FromBinder : ScopeNonLazyBinder
    {
        internal FromBinder(Binding binding) : base(binding) { }

        public ScopeNonLazyBinder FromInstance(object instance)
        {
            if (instance == null || instance is Object o && !o)
                throw new ZenjectException("FromInstance was given a null instance for '" + DiContainer.PrettyName(m_binding.Concrete) + "' (is the installer's reference assigned?).");
            if (!m_binding.Concrete.IsInstanceOfType(instance))
                throw new ZenjectException("FromInstance was given an object of type '" + DiContainer.PrettyName(instance.GetType()) + "', which is not a '" + DiContainer.PrettyName(m_binding.Concrete) + "'.");
            m_binding.Source = BindSource.Instance;
            m_binding.Instance = instance;
            return new ScopeNonLazyBinder(m_binding);
        }

        public NameScopeNonLazyBinder FromNewComponentOnNewGameObject()
        {
            RequireComponentType("FromNewComponentOnNewGameObject");
            m_binding.Source = BindSource.NewComponentOnNewGameObject;
            return new NameScopeNonLazyBinder(m_binding);
        }

        public NameScopeNonLazyBinder FromComponentInNewPrefab(Object prefab)
        {
            RequireComponentType("FromComponentInNewPrefab");
            if (!prefab)
                throw new ZenjectException("FromComponentInNewPrefab was given a null prefab for '" + DiContainer.PrettyName(m_binding.Concrete) + "'.");
            m_binding.Source = BindSource.ComponentInNewPrefab;
            m_binding.Prefab = prefab;
            return new NameScopeNonLazyBinder(m_binding);
        }

        public NameScopeNonLazyBinder FromComponentInNewPrefabResource(string resourcePath)
        {
            RequireComponentType("FromComponentInNewPrefabResource");
            m_binding.Source = BindSource.ComponentInNewPrefabResource;
            m_binding.ResourcePath = resourcePath;
            return new NameScopeNonLazyBinder(m_binding);
        }

        private void RequireComponentType(string method)
        {
            if (!typeof(Component).IsAssignableFrom(m_binding.Concrete) || m_binding.Concrete.IsAbstract)
                throw new ZenjectException(method + " needs a concrete component type, but '" + DiContainer.PrettyName(m_binding.Concrete) + "' is not one.");
        }
    }

    /// <summary>
    /// In this stub this class adds nothing to FromBinder, so Id is never set and a binding cannot
    /// be pointed at another concrete type, while Zenject's bind chain offers WithId and To.
    /// </summary>
    public class ConcreteIdBinder : FromBinder
    {
        internal ConcreteIdBinder(Binding binding) : base(binding) { }
    }
}

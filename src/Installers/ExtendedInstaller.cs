/*
 * Base Zenject installer whose helpers register a type as a single instance that is built eagerly.
 * Every helper falls back to the installer's own Container when no container is given, so a
 * subclass can also bind into another container.
 */
using UnityEngine;
using Zenject;

namespace Installers
{
    public abstract class ExtendedInstaller : MonoInstaller
    {
        protected void Bind<T>(DiContainer container = null)
        {
            if (container == null)
            {
                container = Container;
            }

            // NonLazy makes the container build the instance at startup rather than on first
            // injection.
            container.BindInterfacesAndSelfTo<T>().AsSingle().NonLazy();
        }

        protected void BindSelf<T>(DiContainer container = null)
        {
            if (container == null)
            {
                container = Container;
            }

            // Unlike Bind, only the concrete type can be resolved here, not its interfaces.
            container.Bind<T>().AsSingle().NonLazy();
        }

        protected void Bind<T>(T instance, DiContainer container = null)
        {
            if (container == null)
            {
                container = Container;
            }

            // The given instance is reused rather than a new one being constructed.
            container.BindInterfacesAndSelfTo<T>().FromInstance(instance).AsSingle().NonLazy();
        }

        protected void BindMono<T>(DiContainer container = null) where T : MonoBehaviour
        {
            if (container == null)
            {
                container = Container;
            }

            // Creates a new GameObject named after the type and adds T to it.
            container.BindInterfacesAndSelfTo<T>().FromNewComponentOnNewGameObject().WithGameObjectName(typeof(T).Name).AsSingle().NonLazy();
        }

        protected void BindMonoPrefab<T>(T prefab, DiContainer container = null) where T : MonoBehaviour
        {
            if (container == null)
            {
                container = Container;
            }

            container.BindInterfacesAndSelfTo<T>().FromComponentInNewPrefab(prefab).WithGameObjectName(typeof(T).Name).AsSingle().NonLazy();
        }

        protected void BindMonoResource<T>(string prefabName, DiContainer container = null) where T : MonoBehaviour
        {
            if (container == null)
            {
                container = Container;
            }

            // prefabName is a Resources path, and T is taken from the spawned prefab's components.
            container.BindInterfacesAndSelfTo<T>().FromComponentInNewPrefabResource(prefabName).WithGameObjectName(typeof(T).Name).AsSingle().NonLazy();
        }
    }
}

// Stand-in for Zenject's contexts: MonoInstaller, the ProjectContext (project installers) and a scene's SceneContext.
using System;
using System.Collections.Generic;
using System.Linq;
using EngineStub;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    /// <summary>A component whose InstallBindings fills the container of the context that runs it.</summary>
    public class MonoInstaller : MonoBehaviour
    {
        [Inject]
        protected DiContainer Container { get; set; }

        public virtual void InstallBindings()
        {
            throw new NotImplementedException(GetType().Name + " does not override InstallBindings.");
        }
    }

    /// <summary>
    /// Owns a container: installs it, then at its Start calls Initialize on the bound IInitializable objects, as
    /// Zenject's kernel does, and at its destruction disposes the bound IDisposable ones.
    /// </summary>
    public abstract class Context : MonoBehaviour
    {
        [NonSerialized] private DiContainer m_container;
        [NonSerialized] private bool m_initialized;
        [NonSerialized] private bool m_disposed;

        public DiContainer Container => m_container;

        /// <summary>Injects the installers with the new container and runs their bindings, in order.</summary>
        internal void InstallInto(DiContainer container, IEnumerable<MonoInstaller> installers)
        {
            m_container = container;
            foreach (var installer in installers)
            {
                container.Inject(installer);
                installer.InstallBindings();
            }
        }

        private void Start()
        {
            if (m_initialized || m_container == null) return;
            m_initialized = true;
            m_container.InitializeAll();
        }

        protected virtual void OnDestroy()
        {
            if (m_disposed || m_container == null) return;
            m_disposed = true;
            m_container.DisposeAll();
        }
    }

    /// <summary>
    /// The game-wide context: a DontDestroyOnLoad object "ProjectContext" carrying the registered project installers,
    /// made on first need (the first SceneContext, or <see cref="Instance"/>). Its container is the parent of every
    /// scene container, and new objects it makes go under it.
    /// </summary>
    public class ProjectContext : Context
    {
        private static readonly List<Type> s_installerTypes = new List<Type>();
        private static ProjectContext s_instance;

        static ProjectContext()
        {
            World.Resetting += () => s_instance = null;
        }

        /// <summary>The MonoInstaller types that the ProjectContext adds to itself and runs, in order (kept across world resets).</summary>
        public static IReadOnlyList<Type> InstallerTypes => s_installerTypes;

        /// <summary>Registers a project installer (the host's part: in Unity it sits on the ProjectContext prefab).</summary>
        public static void Register<TInstaller>() where TInstaller : MonoInstaller
        {
            if (!s_installerTypes.Contains(typeof(TInstaller))) s_installerTypes.Add(typeof(TInstaller));
            if (s_instance != null)
                Debug.LogWarning("ProjectContext already exists; " + typeof(TInstaller).Name + " takes effect after the next world reset.");
        }

        public static ProjectContext Instance
        {
            get
            {
                if (s_instance == null) Create();
                return s_instance;
            }
        }

        /// <summary>
        /// Built inactive, as Zenject does, so that its components and the objects made under it wake up only after
        /// the installers have run and everything is injected.
        /// </summary>
        private static void Create()
        {
            var go = new GameObject("ProjectContext");
            go.SetActive(false);
            DontDestroyOnLoad(go);
            var context = go.AddComponent<ProjectContext>();
            s_instance = context;
            try
            {
                var installers = s_installerTypes.Select(t => (MonoInstaller)go.AddComponent(t)).ToList();
                if (SceneManager.Building) Placeholders.FillScene(new[] { go });
                var container = new DiContainer { DefaultParent = go.transform };
                context.InstallInto(container, installers);
                container.InjectGameObject(go);
                container.ResolveNonLazy();
            }
            catch
            {
                s_instance = null;
                DestroyImmediate(go);
                throw;
            }
            go.SetActive(true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (ReferenceEquals(s_instance, this)) s_instance = null;
        }
    }

    /// <summary>
    /// A scene's context. A scene builder adds it to a root object and fills <see cref="Installers"/> (installers on
    /// its own object are found too). Its Awake comes before every other Awake of the scene: it runs the installers
    /// into a child container of the ProjectContext's, injects every not yet injected MonoBehaviour of the scene
    /// (inactive ones too), then makes the NonLazy bindings.
    /// </summary>
    [DefaultExecutionOrder(-9999)]
    public class SceneContext : Context
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        private void Awake()
        {
            var installers = Installers.Where(i => i != null).Concat(GetComponents<MonoInstaller>()).Distinct().ToList();
            var container = new DiContainer(ProjectContext.Instance.Container);
            InstallInto(container, installers);
            foreach (var root in gameObject.scene.GetRootGameObjects())
                container.InjectGameObject(root);
            container.ResolveNonLazy();
        }
    }
}

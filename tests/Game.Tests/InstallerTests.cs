/*
 * Boots a scene whose SceneContext holds one ExtendedInstaller that uses each bind helper in turn.
 * Static counters show that every binding makes exactly one instance at scene start, before
 * anything resolves it. The services depend on each other: PlainService on SelfService,
 * MonoService on IPlainService, ResourceService on MonoService, PrefabService on InstanceService.
 * So the test also checks that injections across the different bind forms all receive the same
 * single object.
 */
using EngineStub;
using Installers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public class InstallerTests
    {
        public interface IPlainService { }

        public class PlainService : IPlainService
        {
            /// <summary>
            /// Counts constructions; the test zeroes it before the scene loads so counts from other
            /// runs don't add in.
            /// </summary>
            public static int Made;
            [Inject] public SelfService Self;
            public PlainService() { Made++; }
        }

        public class SelfService
        {
            public static int Made;
            public SelfService() { Made++; }
        }

        public class InstanceService { }

        public class MonoService : MonoBehaviour
        {
            public static int Made;
            [Inject] public IPlainService Plain;
            public IPlainService SeenInAwake;
            /// <summary>
            /// Plain is copied during Awake so the test can check that injection is done before
            /// Awake runs.
            /// </summary>
            private void Awake() { Made++; SeenInAwake = Plain; }
        }

        public class PrefabService : MonoBehaviour
        {
            [Inject] public InstanceService Instance;
        }

        public class ResourceService : MonoBehaviour
        {
            [Inject] public MonoService Mono;
        }

        public class TestInstaller : ExtendedInstaller
        {
            public static InstanceService Given = new InstanceService();

            public override void InstallBindings()
            {
                // The test expects Bind to register the service under its interface as well:
                // IPlainService resolves to this same object.
                Bind<PlainService>();
                BindSelf<SelfService>();
                Bind(Given);
                BindMono<MonoService>();
                // The test later expects a single PrefabService in the scene, so the object made
                // from this prefab is the only live one.
                BindMonoPrefab(Placeholders.Prefab("PrefabService", typeof(PrefabService)).GetComponent<PrefabService>());
                BindMonoResource<ResourceService>("ResourceService");
            }
        }

        [Fact]
        public void EachBindFormMakesOneNonLazyInstanceWithItsInjectionsFilled()
        {
            using (TestGame.Start())
            {
                // Static counters persist between tests, so they are reset before the scene is
                // built.
                PlainService.Made = SelfService.Made = MonoService.Made = 0;
                World.RegisterScene("InstallerTest", () =>
                {
                    var go = new GameObject("Context");
                    go.AddComponent<SceneContext>().Installers.Add(go.AddComponent<TestInstaller>());
                });
                SceneManager.LoadScene("InstallerTest");
                // One frame step lets the scene load and the context install. The counts are read
                // before any Resolve, so they show the instances were made eagerly.
                World.Step();

                var container = Object.FindObjectOfType<SceneContext>().Container;
                Assert.Equal(1, PlainService.Made);
                Assert.Equal(1, SelfService.Made);
                Assert.Equal(1, MonoService.Made);
                var plain = container.Resolve<PlainService>();
                Assert.Same(plain, container.Resolve<IPlainService>());
                Assert.Same(container.Resolve<SelfService>(), plain.Self);
                Assert.Same(TestInstaller.Given, container.Resolve<InstanceService>());
                var mono = container.Resolve<MonoService>();
                Assert.Same(plain, mono.SeenInAwake);
                // The object made by BindMono is expected to be named after its type.
                Assert.Equal("MonoService", mono.gameObject.name);
                Assert.Same(TestInstaller.Given, container.Resolve<PrefabService>().Instance);
                // ResourceService's injected MonoService must be the same instance the container
                // holds, not a second one.
                Assert.Same(mono, container.Resolve<ResourceService>().Mono);
                Assert.Single(Object.FindObjectsOfType<PrefabService>());
            }
        }
    }
}

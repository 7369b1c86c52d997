/*
 * Runs a scripted integration test as a coroutine: Create makes a persistent host, Append and
 * SetMinTimeScale build the steps and settings fluently, and Execute runs the steps in order. On
 * Awake it replaces any existing EventSystem with the TestEventSystem prefab and binds the
 * project's IInput to an adapter over that prefab's TestInput, so the game reads simulated input.
 * During a run native input is ignored and the time scale is held at or above the configured
 * minimum, and the host is destroyed afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Extensions;
using IntegrationTests.Steps;
using IO;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils.GamesService;
using Utils.GamesService.Providers;
using Zenject;

namespace IntegrationTests
{
    [UsedImplicitly]
    public class TestExecutor : MonoBehaviour
    {
        private readonly List<IEnumerator> _steps = new List<IEnumerator>();
        private TestInput _testInput;

        private bool _isRunning;

        /// <summary>
        /// With -1 the check in Update is false for any non-negative time scale.
        /// </summary>
        private float _minimalTimeScale = -1;

        public static TestExecutor Create()
        {
            GameObject go = new GameObject(typeof(TestExecutor).Name);
            DontDestroyOnLoad(go);

            return go.AddComponent<TestExecutor>();
        }

        private void Awake()
        {
            // The scene's EventSystem is destroyed first so the one from the TestEventSystem
            // prefab is the only one left.
            var eventSystem = FindObjectOfType<EventSystem>();
            if (eventSystem != null)
            {
                Destroy(eventSystem.gameObject);
            }

            GameObject gameObject = Instantiate(Resources.Load<GameObject>("TestEventSystem"));
            gameObject.name = gameObject.name.Replace("(Clone)", string.Empty);

            DontDestroyOnLoad(gameObject);

            _testInput = gameObject.GetComponentInChildren<TestInput>();

            Rebind();
        }

        private void Rebind()
        {
            ProjectContext context = ProjectContext.Instance;
            context.EnsureIsInitialized();

            DiContainer container = context.Container;
            if (container.HasBinding<IInput>())
            {
                // An existing InputAdapter keeps its binding and only switches its provider, so
                // objects that already resolved it start seeing test input; any other IInput
                // binding is replaced by a new adapter.
                if (container.Resolve<IInput>() is InputAdapter adapter)
                {
                    adapter.SetProvider(_testInput);
                }
                else
                {
                    container.Rebind<IInput>().FromInstance(new InputAdapter(_testInput)).AsSingle(typeof(InputAdapter).Name).NonLazy();
                }
            }
            else
            {
                container.Bind<IInput>().FromInstance(new InputAdapter(_testInput)).AsSingle(typeof(InputAdapter).Name).NonLazy();
            }

            if(!container.HasBinding<IGamesService>())
            {
                // The dummy games service is bound only when none exists, leaving an existing
                // binding untouched.
                container.Bind<IGamesService>().FromInstance(new DummyProvider()).AsSingle();
            }
        }

        public TestExecutor SetMinTimeScale(float value)
        {
            _minimalTimeScale = value;
            return this;
        }

        public TestExecutor Append(params IEnumerator[] steps)
        {
            _steps.AddRange(steps);
            return this;
        }

        public TestExecutor Append(int frames)
        {
            _steps.Add(new YieldInstructions.WaitFrames(frames));
            return this;
        }

        public TestExecutor Append(float scaledSeconds)
        {
            _steps.Add(new YieldInstructions.WaitSeconds(scaledSeconds));
            return this;
        }

        private void SetUp()
        {
            int index = 0;
            // Only TestStep entries get Setup; plain waits are skipped and take no index, so
            // indices count TestSteps only, starting at 0.
            foreach (var step in _steps.Where(x => x is TestStep).Cast<TestStep>())
            {
                step.Setup(null, index++, _testInput);
            }

            _isRunning = true;
            _testInput.IgnoreNativeInput = true;
        }

        private void TearDown()
        {
            _testInput.IgnoreNativeInput = false;
            _isRunning = false;
            Destroy(gameObject);
        }

        public IEnumerator Execute(Action<Exception> onComplete)
        {
            SetUp();

            // One frame passes between SetUp and the run; InternalExecute waits another frame
            // before the first step and one more after each step.
            yield return null;
            yield return InternalExecute().SafeRun(onComplete);

            // Restores native input and destroys this executor's object.
            TearDown();
        }

        private IEnumerator InternalExecute()
        {
            yield return null;

            foreach (var step in _steps)
            {
                yield return step;
                yield return null;
            }
        }

        private void Update()
        {
            bool belowMinimum = _isRunning && Time.timeScale < _minimalTimeScale;
            if (belowMinimum)
            {
                Time.timeScale = _minimalTimeScale;
            }
        }
    }
}

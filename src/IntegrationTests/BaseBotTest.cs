/*
 * Base fixture for bot-driven integration tests. SetUp builds an executor queue that first loads
 * the shipyard scene and then runs Check. Subclasses append their own steps to Executor and yield
 * Execute to run the whole queue. Check asserts that the resolved input is the adapter and that
 * exactly one event system is driven by TestInputModule. TearDown resets the time scale, releases
 * test input and destroys the executor.
 */
using System;
using System.Collections;
using System.Linq;
using I2.Loc;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using Zenject;

namespace IntegrationTests
{
	public class BaseBotTest
	{
		protected TestExecutor Executor;
		public const string BotDevice = "bot#";

		public static string GenerateBotName()
		{
			// The seed is the tick count cast to int.
			var random = new System.Random((int)DateTime.Now.Ticks);
			// Appends 12 hex digits, each from Next(16) formatted as X, to an empty seed; for
			// example, 10 then 3 gives "A3".
			var fixedLengthString = Enumerable.Range(0, 12).Aggregate(string.Empty, (s, i) => $"{s}{random.Next(16):X}");
			return $"{BotDevice}{fixedLengthString}";
		}

		[SetUp]
		public virtual void SetUp()
		{
			Executor = TestExecutor.Create()
				.SetMinTimeScale(2.0f)
				.Append(new Steps.LoadSceneTestStep(SceneName.LoadShipyard))
				.Append(Check());
		}

		[TearDown]
		public virtual void TearDown()
		{
			Time.timeScale = 1.0f;

			if (TestInput.Instance != null)
			{
				TestInput.Instance.Release();
			}

			if (Executor != null)
			{
				UnityEngine.Object.Destroy(Executor);
			}
		}

		protected IEnumerator Execute()
		{
			yield return Executor.Execute(exception =>
			{
				if (exception != null)
				{
					Debug.LogException(exception);
					// Logs first, then rethrows so the exception leaves the callback instead of
					// ending there.
					throw exception;
				}
			});
		}

		protected virtual IEnumerator Check()
		{
			yield return null;

			var input = ProjectContext.Instance.Container.Resolve<IO.IInput>();
			Assert.IsInstanceOf<IO.InputAdapter>(input);
			Assert.IsNotInstanceOf<IO.NativeInput>(input);

			var testInputModule = UnityEngine.Object.FindObjectOfType<TestInputModule>();
			Assert.IsTrue(testInputModule != null, "TestInputModule not found!");

			var inputModules = UnityEngine.Object.FindObjectsOfType<BaseInputModule>();
			Assert.IsNotEmpty(inputModules);
			// IsNotEmpty rules out zero, and this check rules out more than one, so exactly one
			// module must exist.
			Assert.IsTrue(inputModules.Length == 1, "More than one input modules");
			var eventSystems = UnityEngine.Object.FindObjectsOfType<EventSystem>();
			Assert.IsNotEmpty(eventSystems);
			Assert.IsTrue(eventSystems.Length == 1, "More than one event systems");
			Assert.IsInstanceOf<TestInputModule>(eventSystems.First().currentInputModule);

			yield return null;
		}
	}
}

/*
 * On-device panel for launching scenario tests. A click runs a fresh TestStep through a
 * TestExecutor on a coroutine, writing progress and exceptions to _output. While Running, Show and
 * Hide return without effect, so only the completion callback brings the panel back. Awake
 * destroys the object as soon as it wakes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IntegrationTests.Scenarios;
using IntegrationTests.Scenarios.Tutorial;
using IntegrationTests.Steps;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace IntegrationTests
{
	public class InGameTestRunner : MonoBehaviour
	{
		[SerializeField]
		private Canvas _canvas;
		[SerializeField]
		private InputField _inputField;
		[SerializeField]
		private InGameTestLine _linePrefab;
		[SerializeField]
		private Text _output;
		[SerializeField]
		private RectTransform _testContainer;
		[SerializeField]
		private GameObject _toggleButton;
		[SerializeField]
		private ScrollRect _scrollRect;
		[SerializeField]
		private GameObject[] _deactivate;

		/// <summary>
		/// Stores factories rather than step instances, so each click gets a new step.
		/// </summary>
		private readonly List<Func<TestStep>> _availableTests = new List<Func<TestStep>>
		{
			() => new TutorialScenario(true),
			ScenarioCollection.RunSingleBattle,
			() => ScenarioCollection.RunBattles(5)
		};

		private enum State
		{
			Hidden,
			Visible,
			Running
		}

		private State _state;

		/// <summary>
		/// Parses the field as an integer: "3" gives 3, while an empty field or "2.5" falls back to
		/// 1.
		/// </summary>
		private float MinTimeScale => int.TryParse(_inputField.text, out var value) ? value : 1f;

		private static string FormatMessage(string message)
			=> $"<color=#FAFABA>{DateTime.Now:HH:mm:ss}</color> [{Time.frameCount}] {message}{Environment.NewLine}";

		private void Awake()
		{
			Destroy(gameObject);
		}

		private void Show()
		{
			if (_state == State.Running)
			{
				return;
			}

			_state = State.Visible;
			_canvas.enabled = true;
			_toggleButton.SetActive(true);
			foreach (var child in _deactivate)
			{
				child.SetActive(true);
			}
		}

		private void Hide()
		{
			if (_state == State.Running)
			{
				return;
			}

			_state = State.Hidden;
			_canvas.enabled = false;
			// The toggle button stays active while hidden so the panel can be reopened.
			_toggleButton.SetActive(true);
			foreach (var child in _deactivate)
			{
				child.SetActive(false);
			}
		}

		[UsedImplicitly]
		public void ToggleState()
		{
			switch (_state)
			{
			case State.Hidden:
				Show();
				break;

			case State.Visible:
				Hide();
				break;
			}
		}

		private void OnTestLineClick(Func<TestStep> testStepGetter)
		{
			var step = testStepGetter();
			Utils.CoroutineRunner.Run(TestCoroutine(step), step.Name);
		}

		private IEnumerator TestCoroutine(TestStep step)
		{
			var logger = new Logger(_output);
			Hide();
			// Hide has just turned the toggle back on, so it is switched off here to block
			// toggling during the run.
			_toggleButton.SetActive(false);
			_state = State.Running;
			_output.text = string.Empty;
			var testName = step.Name;
			var executor = TestExecutor.Create()
				.SetMinTimeScale(MinTimeScale)
				.SetLogger(logger)
				.Append(step);
			_output.text += FormatMessage($"{testName} started!");
			yield return executor.Execute(exception =>
			{
				if (exception != null)
				{
					logger.Log($"{testName} threw an exception:");
					logger.LogException(exception);
				}
				else
				{
					_output.text += FormatMessage($"{testName} completed!");
				}

				// State is reset to Hidden first because Show returns early while Running.
				_state = State.Hidden;
				Show();
			});
			// Waits two frames before setting the normalized position to 0, which scrolls to the
			// bottom of the log.
			yield return null;
			yield return null;
			_scrollRect.verticalNormalizedPosition = 0f;
		}
		private class Logger : ITestLogger
		{
			private readonly Text _text;

			public Logger(Text text)
			{
				_text = text;
			}

			public void Log(string message)
			{
				Debug.LogWarning(message);
				_text.text += FormatMessage(message);
			}

			public void LogException(Exception exception)
			{
				Debug.LogException(exception);
				_text.text += FormatMessage(exception.ToString());
			}
		}
	}
}

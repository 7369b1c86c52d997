/*
 * Provides test steps that scenarios chain together: waiting for a tutorial popup to hide or show,
 * waiting for a scene to load with an optional door wait, and typing text into an InputField or
 * Text through a DOTween tween. Each step does its work in an InternalExecute coroutine and
 * reports failures through NUnit asserts.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using IntegrationTests.Finders;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Assert = NUnit.Framework.Assert;
namespace IntegrationTests.Steps
{
	public class WaitForTutorialPopupHide : TestStep
	{
		protected override IEnumerator InternalExecute()
		{
			// The plain name is tried first, then the "(Clone)" name Unity gives instantiated
			// prefabs.
			var popup = GameObject.Find("TutorialPopup");
			if (popup == null)
			{
				popup = GameObject.Find("TutorialPopup(Clone)");
			}
			// The popup must already exist when this step starts, because the step only waits for
			// it to hide.
			Assert.IsFalse(popup == null, LocalAssertMessage("TutorialPopup was not found!"));

			// Unity's == treats a destroyed object as null, so destroying the popup also ends the
			// wait.
			yield return new WaitUntil(() => popup == null || popup.activeInHierarchy == false);

			yield return null;
		}
	}
	
	public class WaitForTutorialPopupShow : TestStep
	{
		protected override IEnumerator InternalExecute()
		{
			string[] names = new string[]
			{
				"TutorialPopup",
				"TutorialPopup(Clone)",
				"TutorialMiddlePopup",
			};
			while (true)
			{
				// GameObject.Find returns only active objects, so a match means one of the popups
				// is shown.
				var shownName = names.FirstOrDefault(x => GameObject.Find(x) != null);
				if (shownName != null)
				{
					break;
				}
				// Fifteen frames pass between polls.
				yield return null;
				yield return null;
				yield return null;
				yield return null;
				yield return null;
				yield return null;
				yield return null;
				yield return null;
				yield return null;
				yield return null;
				yield return null;
				yield return null;
				yield return null;
				yield return null;
				yield return null;
			}
			
			yield return null;
		}
	}
	public class WaitSceneTestStep : TestStep
	{
		private readonly string _sceneName;
		private readonly bool   _waitForDoors;

		protected override float Timeout => 15f;

		public WaitSceneTestStep(string sceneName, bool waitForDoors = true)
		{
			_sceneName    = sceneName;
			_waitForDoors = waitForDoors;
		}

		protected override IEnumerator InternalExecute()
		{
			var completed = false;
			// The handler ignores other scenes and removes itself after the target scene loads.
			void OnSceneLoaded(Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
			{
				if (scene.name != _sceneName)
				{
					return;
				}

				UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
				completed = true;
	}
			
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
			// Also finishing when the target scene is already active covers a load that completed
			// before the handler was attached.
			yield return new WaitUntil(() => completed || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == _sceneName);
			// The handler is removed here too because the active-scene path leaves it subscribed,
			// and removing an absent handler does nothing.
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
			yield return null;

			if (_waitForDoors)
			{
				yield return AddSubStep(new WaitForDoorsStep());
				yield return null;
			}
		}

		protected override string InternalParams => _sceneName;
	}

	public class WriteInputStep : TestStep
	{
		private readonly IFinder<InputField> _outputFinder;
		private readonly string              _text;

		public WriteInputStep(IFinder<InputField> outputFinder, string text)
		{
			_outputFinder = outputFinder;
			_text = text;
		}

		protected override IEnumerator InternalExecute()
		{
			// Null checks come before member access, so a missing field fails with its own message
			// instead of an exception.
			Assert.IsNotNull(_text, LocalAssertMessage("Input text string is null!"));

			var outputField = _outputFinder.Find(this);
			Assert.IsTrue(outputField != null, LocalAssertMessage("Inputfield not found!"));
			Assert.IsTrue(outputField.isActiveAndEnabled, LocalAssertMessage("Inputfield is disabled"));
			Assert.IsTrue(outputField.textComponent != null, LocalAssertMessage("Output text field not found!"));
			Assert.IsTrue(outputField.textComponent.isActiveAndEnabled, LocalAssertMessage("Output text is disabled"));

			// Because of SetSpeedBased, 32 is a speed and not a duration, so longer text takes
			// longer; WaitForCompletion holds the step until the linear tween ends.
			yield return DOTween.To(() => outputField.text, x => outputField.text = x, _text, 32f).SetTarget(outputField).SetSpeedBased(true).SetEase(Ease.Linear).Play().WaitForCompletion();
		}

		protected override string InternalParams => _text;
	}

	public class WriteTextStep : TestStep
	{
		private readonly IFinder<Text> _outputFinder;
		private readonly string        _text;

		public WriteTextStep(IFinder<Text> outputFinder, string text)
		{
			_outputFinder = outputFinder;
			_text = text;
		}

		protected override IEnumerator InternalExecute()
		{
			Assert.IsNotNull(_text, LocalAssertMessage("Input text string is null!"));

			var outputField = _outputFinder.Find(this);
			Assert.IsTrue(outputField != null, LocalAssertMessage("Output text field not found!"));
			Assert.IsTrue(outputField.isActiveAndEnabled, LocalAssertMessage("Output text is disabled"));

			// This uses the same speed-based linear tween through DOText on the Text component.
			yield return outputField.DOText(_text, 32f).SetSpeedBased(true).SetEase(Ease.Linear).Play().WaitForCompletion();
		}

		protected override string InternalParams => _text;
	}
}

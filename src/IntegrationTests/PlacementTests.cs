/*
 * Checks that trying to buy a corvette without enough soft currency logs the expected placement
 * when the replace popup is confirmed. AssertPlacementStep subscribes to Unity's log callback and
 * runs the wrapped step as a sub-step. It then unsubscribes and asserts that the message "show
 * placement: <id>" was seen.
 */
using System.Collections;
using IntegrationTests.Scenarios;
using IntegrationTests.Scenarios.Tutorial;
using IntegrationTests.Steps;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace IntegrationTests
{
	public class PlacementTests : BaseBotTest
	{
		[UnityTest, Timeout(500000000)]
		public IEnumerator TestNotEnoughSoft()
		{
			Executor.Append(new TutorialScenario(false), new SetLevelStep(9),
				new OpenShipCategoryScenario(Data.Blueprint.ShipCategory.Corvette),
				new ClickButtonStep("BuyNewShipUI/Buy"),
				new AssertPlacementStep("firstTimeNotEnoughCredits",
					new ClickButtonStep("ReplacePopup(Clone)/Background/Ok")));

			yield return Execute();
		}

		private class AssertPlacementStep : TestStep
		{
			private readonly string _placementId;
			private readonly TestStep _step;
			private string _loggedPlacementId;

			public AssertPlacementStep(string placementId, TestStep step)
			{
				_placementId = placementId;
				_step = step;
			}

			protected override IEnumerator InternalExecute()
			{
				Application.logMessageReceived += OnLogMessageReceived;
				yield return AddSubStep(_step);
				// Unsubscribing before the assert keeps the handler from outliving the step when
				// the assert fails.
				Application.logMessageReceived -= OnLogMessageReceived;
				Assert.AreEqual(_placementId, _loggedPlacementId);
			}

			private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
			{
				if (condition == $"show placement: {_placementId}")
				{
					// Stays null if no exactly matching log line arrives, which makes the assert
					// fail.
					_loggedPlacementId = _placementId;
				}
			}
		}
	}
}

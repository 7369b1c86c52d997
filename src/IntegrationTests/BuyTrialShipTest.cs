/*
 * Runs the tutorial and sets level 15, then opens the trial-ship popup and asserts that its Try
 * button is not interactable, and closes it. At level 16 it buys the trial ship, confirms the
 * replace popup and waits for ShipsLoadedEvent plus 20 seconds.
 */
using System.Collections;
using IntegrationTests.Scenarios.Tutorial;
using IntegrationTests.Steps;
using NUnit.Framework;
using UnityEngine.TestTools;
using YieldInstructions;
using static IntegrationTests.Asserts;

namespace IntegrationTests
{
	public class BuyTrialShipTest : BaseBotTest
	{
		private const string TryShipPopupName = "TryShipPopup(Clone)";

		[UnityTest, Timeout(500000000)]
		public IEnumerator TestBuyTrialShip()
		{
			Executor.Append(
				new TutorialScenario(false),
				new SetLevelStep(15),
				new WaitSeconds(2),
				new CloseAllPopupsStep(),
				new ClickButtonStep("TryShipButton")
					.AddPostAsserts(AssertNotInteractable($"{TryShipPopupName}/Window/TryButton")),
				new ClickButtonStep($"{TryShipPopupName}/CloseButton"),
				new SetLevelStep(16),
				new CloseAllPopupsStep(),
				new ClickButtonStep("TryShipButton"),
				new ClickButtonStep("BuyButton"),
				new ClickButtonStep("ReplacePopup(Clone)/Background/Ok"),
				new WaitForEvent<ShipsLoadedEvent>(),
				new WaitSeconds(20)
			);

			yield return Execute();
		}
	}
}

/*
 * Holds reusable scenarios. RunBattle clicks the battle button, waits for BattleScene, runs the
 * battle step and waits 3 frames. ShipEditMode clicks the edit-ship button and waits 10 frames.
 */
using System.Linq;
using UnityEngine;
namespace IntegrationTests.Scenarios
{
	using Finders;
	using Steps;

	public static class ScenarioCollection
	{
		public static Scenario RunBattle()
		{
			return
				new Scenario(nameof(RunBattle))
					.Append
					(
						new ClickButtonStep("YardUI/BottomNav/BattleButton"),
						new WaitSceneTestStep("BattleScene"),
						new BattleStep()
					)
					.Append(3);
		}

		public static Scenario ShipEditMode()
		{
			const string editShipButton = "YardUI/BottomNav/EditShipButton";
			return
				new Scenario(nameof(ShipEditMode))
					.Append
					(
						new ClickButtonStep(editShipButton) // click edit ship
					)
					.Append(10);
		}
	}
}

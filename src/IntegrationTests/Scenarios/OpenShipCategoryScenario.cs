/*
 * Opens a ship category. It clicks the bottom-nav button, waits two frames, clicks the
 * UI.ShipCategory found for the given category, and then waits for the doors.
 */
using Data.Blueprint;
using IntegrationTests.Finders;
using IntegrationTests.Steps;
using UI;
using YieldInstructions;

namespace IntegrationTests.Scenarios
{
	public class OpenShipCategoryScenario : Scenario
	{
		public OpenShipCategoryScenario(Data.Blueprint.ShipCategory shipCategory) 
			: base(null)
		{
			Append
			(
				new ClickButtonStep("BottomNav/SellShipButton"),
				new WaitFrames(2),
				new ClickMonoWithButtonStep<UI.ShipCategory>(Finder.ShipCategory(shipCategory)),
				new WaitForDoorsStep()
			);
		}
	}
}

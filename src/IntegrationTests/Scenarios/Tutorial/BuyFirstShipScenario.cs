/*
 * Scripts the first-ship tutorial. It closes the tutorial popup, buys a ship and enters edit mode
 * through the nested ShipEditMode scenario. It then drags five 1x1 modules onto ship cells, clicks
 * two more cells, accepts the build cost and waits for loading.
 */
using System.Linq;
using UnityEngine;
namespace IntegrationTests.Scenarios.Tutorial
{
	using Finders;
	using Steps;

	public class BuyFirstShipScenario : Scenario
	{
		/// <summary>
		/// The name is passed to the base constructor, which falls back to this subclass's type
		/// name.
		/// </summary>
		public BuyFirstShipScenario(string name = null) : base(name)
		{
			// The steps are queued in the constructor, so they are fixed before the scenario runs,
			// and the Append(3) calls put 3-frame pauses after the module placement and after
			// loading.
			Append
			(
				new ClickCenterStep(), // Click to close popup
				new WaitForTutorialPopupHide(), // Wait popup window close

				new ClickButtonStep("YardUI/BottomNav/BuyShipButton"), // BuyNewShipButton click
				new WaitForDoorsStep(), // Wait doors
				new ClickButtonStep("Shipyard UI/BuyNewShipUI/Buy"), // Click buy ship button

				new WaitForPopupAndDoorsStep(), // Wait Popup Doors

				// Edit ship
				ScenarioCollection.ShipEditMode(),
				new DragDropModule
				(
					Finder.ModuleButton("Ballistic1x1"),
					Finder.ShipCell(1, 2)
					, 0.25f
				),
				new DragDropModule
				(
					Finder.ModuleButton("Ballistic1x1"),
					Finder.ShipCell(1, 3)
					, 0.25f
				),
				new DragDropModule
				(
					Finder.ModuleButton("Reactor1x1"),
					Finder.ShipCell(1, 1)
					, 0.25f
				),
				new DragDropModule
				(
					Finder.ModuleButton("Engine1x1"),
					Finder.ShipCell(1, 0)
					, 0.25f
				),
				new DragDropModule
				(
					Finder.ModuleButton("Armor1x1"),
					Finder.ShipCell(0, 1)
					, 0.25f
				),

				new SimpleClickStep<ShipCell>(Finder.ShipCell(1, 4)),
				new SimpleClickStep<ShipCell>(Finder.ShipCell(2, 1))
			)
			.Append(3)
			.Append
			(
				new ClickButtonStep("BuildUI/CostPanel/Accept"),

				new WaitForLoadingPopupStep()
			)
			.Append(3);
		}
	}
}

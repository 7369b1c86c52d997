/*
 * Plays the shipyard end to end through TestGame: the tutorial's first ship, free building with
 * drag, hold, tap and undo, placement rules and battle readiness, module info, buying slots, ships
 * and mods, repair after a battle, trading a ship, and a restart that restores the slots. Most
 * tests start from Veteran, a booted game with the tutorial marked done, and BuyScout, which buys
 * the free ship into the current slot. Purchases and battles rebuild the PlayerMenu scene. Each of
 * those steps therefore waits in WaitForNewYard until a new ShipyardUI instance shows the open
 * yard before going on. Layouts are compared as sorted id@x,y lists, read from the live ship or
 * from the slot JSON saved in the game's data folder, and money is compared as a (soft, hard)
 * pair.
 */
using System.IO;
using System.Linq;
using Data;
using EngineStub;
using Newtonsoft.Json.Linq;
using ShipBuilding.Modules;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The shipyard (issue 4): the tutorial's first ship, free building, module info, slots and ship purchases, mods,
    /// repair, trade and a restart. A veteran is a new player whose tutorial is over (level 1, 5000 soft, 100 hard,
    /// one empty slot, the four basic modules); the Scout (free) comes with an engine, a reactor and three armour plates.
    /// </summary>
    public class ShipyardTests
    {
        [Fact]
        public void TutorialBuysAndBuildsTheFirstShipAndSavesItBattleReady()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                BuyScout(game);
                // Buying the Scout moves the tutorial to Build1.
                Assert.Equal(FirstTimeFlow.FlowState.Build1, Flow.GetCurrentState());

                game.Run("click EditShipButton");
                // Accept is absent until the tutorial asks for it.
                Assert.Null(TestGame.Find("BuildUI/CostPanel/Accept"));
                // Each cannon brings the build's next dialog; the last cannon, the one that asks for Accept.
                game.Run("drag ModuleButtonPrefab(Clone) Ship0/Cell_1_2");
                game.Run("wait 2");
                Assert.Contains("Text \"Well done! Add another cannon.\"", game.Tree("PopupManager"));
                game.Run("drag ModuleButtonPrefab(Clone) Ship0/Cell_1_3");
                game.Run("wait 2");
                Assert.Contains("Text \"Your ship is ready. Tap Accept to save it.\"", game.Tree("PopupManager"));
                game.Run("click BuildUI/CostPanel/Accept");
                // The save is finished once slot 0 in the saved player file is marked battleReady.
                // Reading the file checks what was written, not the ship in memory.
                game.WaitFor(() => Slot(game, 0).Value<bool>("battleReady"), 5, "the upload");

                Assert.Equal(FirstTimeFlow.FlowState.Battle1, Flow.GetCurrentState());
                // The slot's data is a JSON string whose main field is itself JSON text, hence the
                // two parses.
                var saved = JObject.Parse((string) JObject.Parse((string) Slot(game, 0)["data"])["main"]);
                // Sorting both sides makes the check independent of the order in which modules
                // were saved.
                Assert.Equal(Layout(ScoutStart + " Ballistic1x1@1,2 Ballistic1x1@1,3"), Layout(saved));
            }
        }

        [Fact]
        public void FirstBuildTakesOnlyTheCannonOnItsTwoCells()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                BuyScout(game);
                game.Run("click EditShipButton");
                // Module buttons come in the order FindAll returns them; in these tests index 0 is
                // the cannon and index 3 the armour.
                var buttons = ModuleButtons();

                // During the tutorial a cannon dropped on any other cell, or another module
                // dropped on the asked cell, is refused, and the Scout keeps its starting layout.
                Ui.Drag(buttons[0], TestGame.Find("Ship0/Cell_1_4"));
                Ui.Drag(buttons[0], TestGame.Find("Ship0/Cell_0_2"));
                Ui.Drag(buttons[3], TestGame.Find("Ship0/Cell_1_2"));
                Assert.Equal(Layout(ScoutStart), Layout(0));

                // Only the cannon on Cell_1_2 is taken.
                Ui.Drag(buttons[0], TestGame.Find("Ship0/Cell_1_2"));
                Assert.Equal(Layout(ScoutStart + " Ballistic1x1@1,2"), Layout(0));
            }
        }

        [Fact]
        public void DragHintOverAPulseStopsThePulse()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                BuyScout(game);
                game.Run("click EditShipButton");
                var help = NonPersistentSingleton<HelpModuleDrag>.Instance;
                // Starts the pulse hint at the origin and gives it 0.3 seconds to be mid-pulse.
                help.ScaleAtPosition(Vector3.zero, false);
                game.Run("wait 0.3");
                // Switching to the drag hint must stop the pulse, so the scale read now must be
                // unchanged half a second later.
                help.DragPoints(ModuleButtons()[0].transform, TestGame.Find("Ship0/Cell_1_2").transform);
                var scale = help.transform.localScale;
                // The drag hint holds still for its first second.
                game.Run("wait 0.5");
                Assert.Equal(scale, help.transform.localScale);
            }
        }

        [Fact]
        public void FreeBuildingPlacesMovesTapsAndUndoes()
        {
            using (var game = Veteran())
            {
                BuyScout(game);
                game.Run("click EditShipButton");
                // Undo is disabled while there is nothing to undo.
                Assert.Equal("UndoButton  Button (not interactable)", game.Tree("BuildUI/UndoButton"));

                game.Run("drag ModuleButtonPrefab(Clone) Ship0/Cell_1_2");
                Assert.Equal(Layout(ScoutStart + " Ballistic1x1@1,2"), Layout(0));
                // A hold picks the cannon up from the grid; a tap on an empty cell places the last module picked.
                game.Run("drag Ship0/Cell_1_2 Ship0/Cell_1_3 1");
                Assert.Equal(Layout(ScoutStart + " Ballistic1x1@1,3"), Layout(0));
                // A drag that starts and ends on the same empty cell is a tap, which places
                // another of the module last picked, the cannon.
                game.Run("drag Ship0/Cell_1_2 Ship0/Cell_1_2");
                Assert.Equal(Layout(ScoutStart + " Ballistic1x1@1,3 Ballistic1x1@1,2"), Layout(0));

                // Each undo reverts one step, newest first: the tap, then the move, then the first
                // placement, after which Undo is disabled again.
                game.Run("click BuildUI/UndoButton");
                Assert.Equal(Layout(ScoutStart + " Ballistic1x1@1,3"), Layout(0));
                game.Run("click BuildUI/UndoButton");
                Assert.Equal(Layout(ScoutStart + " Ballistic1x1@1,2"), Layout(0));
                game.Run("click BuildUI/UndoButton");
                Assert.Equal(Layout(ScoutStart), Layout(0));
                Assert.Equal("UndoButton  Button (not interactable)", game.Tree("BuildUI/UndoButton"));
            }
        }

        [Fact]
        public void AnUndoAfterAnAcceptPutsAMovedModuleBack()
        {
            using (var game = Veteran())
            {
                BuyScout(game);
                game.Run("click EditShipButton");
                // Accepting without changes and reopening the editor starts a new editing session.
                game.Run("click BuildUI/CostPanel/Accept");
                game.Run("click EditShipButton");
                // A hold on the armour at 0,1 moves it to 0,2.
                game.Run("drag Ship0/Cell_0_1 Ship0/Cell_0_2 1");
                Assert.Equal(Layout(ScoutStart.Replace("Armor1x1@0,1", "Armor1x1@0,2")), Layout(0));
                // The move made after the Accept is still undone in the new session.
                game.Run("click BuildUI/UndoButton");
                Assert.Equal(Layout(ScoutStart), Layout(0));
            }
        }

        [Fact]
        public void DropsOverOtherModulesReplaceThemAndOffTheHullOrOnTheWrongCellDropNothing()
        {
            using (var game = Veteran())
            {
                BuyScout(game);
                game.Run("click EditShipButton");
                var cannon = ModuleButtons()[0];
                var armour = ModuleButtons()[3];

                // The cannon dropped on the armour at 1,4 replaces it.
                Ui.Drag(cannon, TestGame.Find("Ship0/Cell_1_4"));
                Assert.Equal(Layout("Engine1x1@1,0 Reactor1x1@1,1 Armor1x1@0,1 Armor1x1@2,1 Ballistic1x1@1,4"), Layout(0));
                // The next three drops land off the hull or on a cell of the wrong kind, and all
                // three leave the layout as it was.
                Ui.Drag(cannon, TestGame.Find("Ship0/Cell_0_2"));
                Ui.Drag(cannon, TestGame.Find("Ship0/Cell_0_0"));
                Ui.Drag(armour, TestGame.Find("Ship0/Cell_1_0"));
                Assert.Equal(Layout("Engine1x1@1,0 Reactor1x1@1,1 Armor1x1@0,1 Armor1x1@2,1 Ballistic1x1@1,4"), Layout(0));
                // No refused drop may leave a Module object behind without a ship.
                Assert.DoesNotContain(Object.FindObjectsOfType<Module>(), m => m.ship == null);

                // One undo reverts the replacement and brings the armour back at 1,4.
                game.Run("click BuildUI/UndoButton");
                Assert.Equal(Layout(ScoutStart), Layout(0));
                Ui.Drag(cannon, TestGame.Find("Ship0/Cell_1_2"));
                // Cancel throws away the unsaved cannon and restores the last accepted layout.
                game.Run("click BuildUI/CostPanel/Cancel");
                Assert.Equal(Layout(ScoutStart), Layout(0));
            }
        }

        [Fact]
        public void PlacementFollowsTheCellKindsTheGridEdgesAndTheBoughtMods()
        {
            using (var game = Veteran())
            {
                BuyScout(game);
                game.Run("click EditShipButton");
                var ship = ShipyardUI.Instance.GetShip(0);
                var database = CustomScriptableObject<ModuleDatabase>.Instance;
                var cannon = database.GetModulePrefab("Ballistic1x1");
                var longCannon = database.GetModulePrefab("Ballistic1x2");
                var engine = database.GetModulePrefab("Engine1x1");

                // The long cannon is 1 wide and 2 high. At 1,2 it covers 1,2 and 1,3, which are
                // free. At 1,3 it would cover the armour at 1,4, so it is BlockedByOthers. At 1,4
                // it runs past the grid's end, so it is Invalid.
                Assert.Equal(Ship.ModulePlacement.Valid, ship.CanPlace(1, 2, 1, 2, longCannon));
                Assert.Equal(Ship.ModulePlacement.BlockedByOthers, ship.CanPlace(1, 3, 1, 2, longCannon));
                Assert.Equal(Ship.ModulePlacement.Invalid, ship.CanPlace(1, 4, 1, 2, longCannon));
                // -1 and 3 on the first axis lie off the grid.
                Assert.Equal(Ship.ModulePlacement.Invalid, ship.CanPlace(-1, 2, 1, 1, cannon));
                Assert.Equal(Ship.ModulePlacement.Invalid, ship.CanPlace(3, 2, 1, 1, cannon));
                // An engine on the reactor's cell 1,1 is Invalid, while on its own cell 1,0,
                // already taken, it is BlockedByOthers. Invalid therefore means a wrong cell or
                // off the grid, and BlockedByOthers a fitting cell that is occupied.
                Assert.Equal(Ship.ModulePlacement.Invalid, ship.CanPlace(1, 1, 1, 1, engine));
                Assert.Equal(Ship.ModulePlacement.BlockedByOthers, ship.CanPlace(1, 0, 1, 1, engine));
                // The wing mounts (the Scout's mod) add two weapon cells at the bow's corners.
                Assert.Equal(Ship.ModulePlacement.Invalid, ship.CanPlace(0, 4, 1, 1, cannon));
                ship.ShowMod(1);
                Assert.Equal(Ship.ModulePlacement.Valid, ship.CanPlace(0, 4, 1, 1, cannon));
                Assert.Equal(Ship.ModulePlacement.Valid, ship.CanPlace(2, 4, 1, 1, cannon));
            }
        }

        [Fact]
        public void AShipIsBattleReadyWithAGunAnEngineAndEnoughPower()
        {
            using (var game = Veteran())
            {
                BuyScout(game);
                game.Run("click EditShipButton");
                var ship = ShipyardUI.Instance.GetShip(0);
                // A bare Scout has an engine and a reactor but no gun.
                Assert.False(ship.IsBattleReady());

                // Cannons draw 2 each, the engine 1; the reactor gives 10.
                game.Run("drag ModuleButtonPrefab(Clone) Ship0/Cell_1_2");
                // One cannon draws 2 + 1 for the engine = 3 of the reactor's 10.
                Assert.True(ship.IsBattleReady());
                // ShowMod(1) opens the two wing cells so that five cannons fit.
                ship.ShowMod(1);
                foreach (var cell in new[] { "Cell_1_3", "Cell_1_4", "Cell_0_4", "Cell_2_4" })
                    game.Run("drag ModuleButtonPrefab(Clone) Ship0/" + cell);
                // Five cannons draw 10, plus 1 for the engine makes 11, over the reactor's 10.
                Assert.Equal(5, ship.GetModuleDistributionData()[ModuleCategories.Ballistic]);
                Assert.False(ship.IsBattleReady());
                // Undoing the last cannon leaves 8 + 1 = 9, which is enough again.
                game.Run("click BuildUI/UndoButton");
                Assert.True(ship.IsBattleReady());
                // Clearing the 1x1 area at 1,0 removes the engine, and without an engine the ship
                // is not ready.
                ship.ClearModules(1, 0, 1, 1);
                Assert.False(ship.IsBattleReady());
            }
        }

        [Fact]
        public void ATapOnAModuleShowsItsInfoInTheSimpleOrTheExpertView()
        {
            using (var game = Veteran())
            {
                BuyScout(game);
                game.Run("click EditShipButton");
                // A tap on the first button, the cannon, opens its info popup. By default only the
                // simple view exists.
                game.Run("click ModuleButtonPrefab(Clone)");
                Assert.Contains("SimpleModuleName  Text \"Ballistic1x1\"", game.Tree("ModuleInfoPopup(Clone)/SimpleContainer"));
                Assert.Null(TestGame.Find("ModuleInfoPopup(Clone)/ExpertContainer"));
                game.Run("click ModuleInfoPopup(Clone)/Close");
                Assert.Null(TestGame.Find("ModuleInfoPopup(Clone)"));

                // The setting is changed directly on the Settings asset rather than through the
                // toggle, and the next popup reads it.
                CustomScriptableObject<Settings>.Instance.ExpertModuleView = true;
                game.Run("click ModuleButtonPrefab(Clone)");
                var expert = game.Tree("ModuleInfoPopup(Clone)/ExpertContainer/ExpertData");
                Assert.Contains("Health : 40", expert);
                Assert.Contains("Damage x 5", expert);
                Assert.Contains("Range : 45", expert);
                Assert.Null(TestGame.Find("ModuleInfoPopup(Clone)/SimpleContainer"));
            }
        }

        [Fact]
        public void ASlotAndShipsAreBoughtForSoftOrHardAndAShipInTheSlotIsReplacedAfterAsking()
        {
            using (var game = Veteran())
            {
                BuyScout(game);
                // NextSlot moves to the locked second slot.
                game.Run("click YardUI/NextSlot");
                var yard = ShipyardUI.Instance;
                // Buying the slot rebuilds the menu on slot 1.
                game.Run("click LockedSlot/BuySlotButton");
                WaitForNewYard(game, yard, "the slot");
                Assert.Equal(1, ShipyardUI.Instance.CurrentSlot);

                yard = ShipyardUI.Instance;
                // The Corvette bought for soft fills the new slot. The slot and this ship together
                // take 2000 of the 5000 soft, and hard is unchanged.
                BuyCorvette(game, "Buy");
                WaitForNewYard(game, yard, "the corvette");
                Assert.Equal((3000, 100), Currencies());

                // Buying again into a filled slot asks before replacing, and Cancel keeps both the
                // ship and the money.
                BuyCorvette(game, "BuyHard");
                game.Run("click ReplacePopup(Clone)/Background/Cancel");
                Assert.Equal((3000, 100), Currencies());
                BuyCorvette(game, "BuyHard");
                yard = ShipyardUI.Instance;
                // Ok replaces slot 1's Corvette with a new one for 20 hard (100 to 80), while slot
                // 0 keeps its Scout.
                game.Run("click ReplacePopup(Clone)/Background/Ok");
                WaitForNewYard(game, yard, "the second corvette");
                Assert.Equal("Scout Corvette", string.Join(" ", Enumerable.Range(0, 2).Select(i => ShipyardUI.Instance.GetShip(i).blueprintId)));
                Assert.Equal((3000, 80), Currencies());
            }
        }

        [Fact]
        public void AShipThePlayerCantPayOpensTheNotEnoughPopupAndBuysNothing()
        {
            using (var game = Veteran())
            {
                BuyScout(game);
                game.Run("click BuyShipButton");
                // The Cruiser's soft Buy button is disabled, and its hard button opens the
                // not-enough popup instead of buying.
                game.Run("click BuyUI/Categories/Cruiser");
                Assert.Equal("Buy  Button (not interactable)", game.Tree("BuyUI/BuyNewShipUI/Buy"));
                game.Run("click BuyUI/BuyNewShipUI/BuyHard");
                Assert.NotNull(TestGame.Find("NotEnoughHardPopupPrefab(Clone)"));

                // With soft cut to 1000, the Corvette's soft Buy stays clickable but opens the
                // not-enough popup, not the replace question.
                Data.PlayerData.Instance.SoftCurrency = 1000;
                game.Run("click BuyUI/Back");
                BuyCorvette(game, "Buy");
                Assert.NotNull(TestGame.Find("NotEnoughSoftPopupPrefab(Clone)"));
                Assert.Null(TestGame.Find("ReplacePopup(Clone)"));
                // The wait gives any purchase time to land. None does: slot 0 keeps the Scout and
                // the money is unchanged.
                game.Run("wait 2");
                Assert.Equal("Scout", ShipyardUI.Instance.GetShip(0).blueprintId);
                Assert.Equal((1000, 100), Currencies());
            }
        }

        [Fact]
        public void AModIsBoughtForHardCurrencyAndOpensItsCells()
        {
            using (var game = Veteran())
            {
                BuyScout(game);
                game.Run("click YardUI/BottomNav/ModsButton");
                game.Run("click ModsUI/Mods/ModButtonTemplate(Clone)");
                // The first mod template is the wing mounts, priced at 10 hard.
                Assert.Equal("Cost  Text \"10\"", game.Tree("ModsUI/Purchase/Cost"));
                game.Run("click ModsUI/Purchase/Buy");
                game.WaitFor(() => TestGame.Find("ModUnlockedPopup(Clone)") != null, 5, "the mod");

                Assert.Equal("ModName  Text \"Wing mounts (owned)\" #66FF66", game.Tree("ModsUI/ModName"));
                Assert.Null(TestGame.Find("ModsUI/Purchase"));
                // Hard drops from 100 to 90, and soft is untouched.
                Assert.Equal((5000, 90), Currencies());
                // Slot 0's mods value becomes 1, the value ShowMod is given in the placement tests
                // to open the wing cells.
                Assert.Equal(1, Shipyard.Instance.GetSlotData(0).mods);
                game.Run("click ModUnlockedPopup(Clone)/Ok");
                game.Run("click ModsUI/Back");
                game.Run("click EditShipButton");
                // The bought mod opens 0,4 in the editor as well.
                game.Run("drag ModuleButtonPrefab(Clone) Ship0/Cell_0_4");
                Assert.Equal(Layout(ScoutStart + " Ballistic1x1@0,4"), Layout(0));
            }
        }

        [Fact]
        public void AfterABattleTheRepairTimerRunsAndAnInstantRepairCostsWhatItShows()
        {
            using (var game = Veteran())
            {
                var yard = ShipyardUI.Instance;
                // With the slot empty, the Corvette is bought for 2000 soft, leaving 3000.
                BuyCorvette(game, "Buy");
                WaitForNewYard(game, yard, "the corvette");
                game.Run("click EditShipButton");
                // Drops from buttons 2, 1 and 0 fill cells 1,0, 0,1 and 1,2 before the ship is
                // accepted and sent into battle.
                Ui.Drag(ModuleButtons()[2], TestGame.Find("Ship0/Cell_1_0"));
                Ui.Drag(ModuleButtons()[1], TestGame.Find("Ship0/Cell_0_1"));
                Ui.Drag(ModuleButtons()[0], TestGame.Find("Ship0/Cell_1_2"));
                game.Run("click BuildUI/CostPanel/Accept");
                FightAndForfeit(game);

                // 10 celestium for the corvette's 5 minutes, scaled by the time left.
                Assert.Equal("Cost  Text \"10\"", game.Tree("RepairTimer/Container/Cost"));
                game.Run("wait 30");
                // After 30 of the 300 seconds, 270 are left: 10 × 270 / 300 = 9, and the timer
                // reads 4 minutes and some seconds.
                Assert.Equal("Cost  Text \"9\"", game.Tree("RepairTimer/Container/Cost"));
                Assert.StartsWith("Time  Text \"4:", game.Tree("RepairTimer/Container/Time"));

                // The instant repair charges the 9 shown, taking hard from 100 to 91, while soft
                // is 3000 plus the 100 from the lost battle.
                game.Run("click RepairTimer/Container/InstantRepair");
                game.WaitFor(() => TestGame.Find("RepairTimer/Container") == null, 5, "the repair");
                Assert.True(Shipyard.Instance.GetTimeToRepair(0) <= 0);
                Assert.Equal((3100, 91), Currencies());
            }
        }

        [Fact]
        public void ABattleWhileTheShipIsRepairedOpensThePopupThatRepairsIt()
        {
            using (var game = Veteran())
            {
                BuyScout(game);
                BuildCannonAndFight(game);
                // A battle is asked for while the repair timer runs, so the repair popup opens
                // instead.
                game.Run("click YardUI/BottomNav/BattleButton");
                Assert.Equal("RepairCostText  Text \"1\"", game.Tree("NeedToRepairPopup(Clone)/RepairCostText"));

                game.Run("click NeedToRepairPopup(Clone)/Repair");
                game.WaitFor(() => TestGame.Find("RepairTimer/Container") == null, 5, "the repair");
                Assert.Null(TestGame.Find("NeedToRepairPopup(Clone)"));
                // Soft is 5000 plus 100 from the loss and hard is 100 less the 1 paid, and the
                // game stays in PlayerMenu rather than starting the battle.
                Assert.Equal((5100, 99), Currencies());
                Assert.Equal("PlayerMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
        }

        [Fact]
        public void AShipThatFoughtIsTradedForItsHardReward()
        {
            using (var game = Veteran())
            {
                BuyScout(game);
                // The sell button has no content before the ship has fought.
                Assert.Null(TestGame.Find("SellShipButton/Content"));
                BuildCannonAndFight(game);
                Assert.NotNull(TestGame.Find("SellShipButton/Content"));

                game.Run("click YardUI/BottomNav/SellShipButton");
                Assert.Equal("HardReward  Text \"1\"", game.Tree("TradeShipPopup(Clone)/HardReward"));
                Assert.Contains("MessageText  Text \"default, trade this ship", game.Tree("TradeShipPopup(Clone)"));
                game.Run("click TradeShipPopup(Clone)/Yes");
                // The trade is finished once slot 0 has no ship.
                game.WaitFor(() => ShipyardUI.Instance.GetShip(0) == null, 5, "the trade");

                Assert.Equal("ShipName  Text \"Empty slot\"", game.Tree("YardUI/ShipName"));
                Assert.NotNull(TestGame.Find("ShipClearedPopup(Clone)/Ok"));
                // Hard rises from 100 to 101, and soft keeps the 100 from the loss.
                Assert.Equal((5100, 101), Currencies());
                // The saved slot's main text is emptied, so a restart finds no ship there.
                Assert.Equal("", (string) JObject.Parse((string) Slot(game, 0)["data"])["main"]);
            }
        }

        [Fact]
        public void ARestartBringsBackTheSlotsAndTheirShips()
        {
            using (var game = Veteran())
            {
                BuyScout(game);
                game.Run("click EditShipButton");
                game.Run("drag ModuleButtonPrefab(Clone) Ship0/Cell_1_2");
                // Accept saves the cannon before the test moves to the second slot.
                game.Run("click BuildUI/CostPanel/Accept");
                game.Run("click YardUI/NextSlot");
                var yard = ShipyardUI.Instance;
                game.Run("click LockedSlot/BuySlotButton");
                WaitForNewYard(game, yard, "the slot");
                yard = ShipyardUI.Instance;
                BuyCorvette(game, "Buy");
                WaitForNewYard(game, yard, "the corvette");

                // The restart reads the slots, ships and current slot back from the saved data.
                using (var again = game.Restart())
                {
                    again.Boot();
                    Assert.Equal(2, Shipyard.Instance.SlotsOpen);
                    Assert.Equal(Layout(ScoutStart + " Ballistic1x1@1,2"), Layout(0));
                    Assert.Equal("Corvette", ShipyardUI.Instance.GetShip(1).blueprintId);
                    Assert.Equal("ShipName  Text \"Scout\"", again.Tree("YardUI/ShipName"));
                }
            }
        }

        /// <summary>
        /// The Scout's modules as bought, in id@x,y form. Tests append placed modules or Replace
        /// one entry, and Layout sorts both sides before comparing.
        /// </summary>
        private const string ScoutStart = "Engine1x1@1,0 Reactor1x1@1,1 Armor1x1@0,1 Armor1x1@2,1 Armor1x1@1,4";

        /// <summary>
        /// Read on every use, so it always gives the FirstTimeFlow of the game running now, also
        /// after a restart.
        /// </summary>
        private static FirstTimeFlow Flow => BehaviourSingleton<FirstTimeFlow>.Instance;

        /// <summary>The PlayerMenu scene made again (after a purchase, a battle...), its doors open on the yard.</summary>
        private static void WaitForNewYard(TestGame game, ShipyardUI old, string what) =>
            game.WaitFor(() => ShipyardUI.Instance != old && OnYard(), 10, what);

        /// <summary>The shipyard's yard is on the screen, the doors open.</summary>
        private static bool OnYard() =>
            UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "PlayerMenu" && UI.Doors.Instance.IsOpen
            && ShipyardUI.Instance != null && ShipyardUI.Instance.CurrentTab == ShipyardTabType.Yard;

        /// <summary>A new player whose tutorial is over, on the shipyard.</summary>
        private static TestGame Veteran()
        {
            var game = TestGame.Start();
            game.Boot();
            // The tutorial's dialog is closed before the flow is marked done, so no tutorial popup
            // stays over the yard.
            Flow.HideDialog();
            Flow.SetState(FirstTimeFlow.FlowState.AllDone);
            Flow.fakeStatistics = false;
            return game;
        }

        /// <summary>Buys the Scout (free) into the current slot from the shop's first category.</summary>
        private static void BuyScout(TestGame game)
        {
            game.Run("click BuyShipButton");
            game.Run("click BuyUI/Categories/Corvette");
            // Taken before Buy so that the wait can tell the rebuilt yard from this one.
            var yard = ShipyardUI.Instance;
            game.Run("click BuyUI/BuyNewShipUI/Buy");
            WaitForNewYard(game, yard, "the Scout");
        }

        /// <summary>Picks the Corvette (the first category's second ship) and taps the given buy button.</summary>
        private static void BuyCorvette(TestGame game, string button)
        {
            // Next moves from the first ship, the Scout, to the Corvette, and the button name
            // picks Buy for soft or BuyHard for hard. There is no wait here, because a purchase
            // may end in a popup rather than a rebuilt yard, so callers wait as each case needs.
            game.Run("click BuyShipButton");
            game.Run("click BuyUI/Categories/Corvette");
            game.Run("click BuyUI/BuyNewShipUI/Next");
            game.Run("click BuyUI/BuyNewShipUI/" + button);
        }

        private static void BuildCannonAndFight(TestGame game)
        {
            // One cannon at 1,2, accepted, makes the Scout battle ready. The lost battle that
            // follows starts the repair timer and enables the trade button.
            game.Run("click EditShipButton");
            game.Run("drag ModuleButtonPrefab(Clone) Ship0/Cell_1_2");
            game.Run("click BuildUI/CostPanel/Accept");
            FightAndForfeit(game);
        }

        /// <summary>
        /// A PvP battle of the current ship that the player gives up at once (a loss: 100 soft), back on the shipyard with
        /// the repair timer running.
        /// </summary>
        private static void FightAndForfeit(TestGame game)
        {
            game.Run("click YardUI/BottomNav/BattleButton");
            // The battle has begun when a Ship exists and reports isInBattle.
            game.WaitFor(() => TestGame.Find<Ship>() != null && TestGame.Find<Ship>().isInBattle, 30, "the battle");
            // Forfeit ends the battle at once as a loss.
            BehaviourSingleton<BattleManager>.Instance.Forfeit();
            // Thanks to the ?. operator the wait keeps polling while the popup is missing, and it
            // ends once the OK label reads OK.
            game.WaitFor(() => TestGame.Find("BattleResultPopup/OkButton/Text")?.GetComponent<UnityEngine.UI.Text>().text == "OK", 30, "the result");
            game.Run("click BattleResultPopup/OkButton");
            // Returns only on the yard and once the repair timer shows a cost, so callers can read
            // it straight away.
            game.WaitFor(() => OnYard() && TestGame.Find("RepairTimer/Container/Cost")?.GetComponent<UnityEngine.UI.Text>().text.Length > 0, 30, "the repair timer");
        }

        /// <summary>
        /// Takes only the buttons under ContainerRectTransform, in the order FindAll gives them.
        /// </summary>
        private static System.Collections.Generic.List<GameObject> ModuleButtons() =>
            Host.Commands.FindAll("ContainerRectTransform/ModuleButtonPrefab(Clone)").ToList();

        private static (int, int) Currencies() => (Data.PlayerData.Instance.SoftCurrency, Data.PlayerData.Instance.HardCurrency);

        /// <summary>The modules of a slot's ship as "id@x,y", sorted.</summary>
        private static string Layout(int slot) => Layout(JObject.Parse(ShipyardUI.Instance.GetShip(slot).GetData()));

        /// <summary>
        /// Builds id@x,y entries from the modules array, then sorts them through the string
        /// overload.
        /// </summary>
        private static string Layout(JObject ship) =>
            Layout(string.Join(" ", ship["modules"].Select(m => (string) m["id"] + "@" + (int) m["x"] + "," + (int) m["y"])));

        /// <summary>
        /// Ordinal sorting gives the same order under any culture, so two layouts match whenever
        /// they hold the same modules.
        /// </summary>
        private static string Layout(string modules) => string.Join(" ", modules.Split(' ').OrderBy(m => m, System.StringComparer.Ordinal));

        /// <summary>The slot as the server stand-in keeps it (its SlotData text, battleReady...).</summary>
        private static JObject Slot(TestGame game, int slot) =>
            (JObject) JObject.Parse(File.ReadAllText(Path.Combine(game.Folder, "server", "players", "1.json")))["slots"][slot];
    }
}

/*
 * Xunit tests drive the running game through TestGame's text commands and check the dumped UI
 * trees of the campaign screen. They cover mission and reward hex states, level-locked sectors,
 * the guards on starting a mission, won and lost missions, paid rewards, state kept across
 * restarts, the first-time guide, dialog taps and HexCoord geometry. The helpers find live hex
 * buttons by their settings id, and they read action states straight from the CampaignService that
 * the Zenject project container resolves. The Setup class builds the starting points: a
 * levelled-up player, a ready ship, one played battle and a screen with no popups. Most steps need
 * a Boot after each start or scene return, and CampaignsButton must be clicked before hexes are
 * looked up, because Hex only searches objects that exist and are active.
 */
using System.Collections.Generic;
using System.Linq;
using Campaign;
using Campaign.Settings;
using Campaign.Data;
using Campaigns.UI;
using EngineStub;
using Newtonsoft.Json.Linq;
using UI.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    /// <summary>Issue 6: the campaign tab, its missions and rewards.</summary>
    public class CampaignTests
    {
        /// <summary>
        /// A new player's view: only the first mission is open, and its successor and its reward
        /// stay closed until it is won.
        /// </summary>
        [Fact]
        public void CampaignTabShowsTheSectorsWithTheirHexStatesAndLocksTheSectorAboveThePlayersLevel()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                game.Run("click CampaignsButton");

                // Hex returns null when no active button carries the id, so a missing hex fails
                // here with a null reference rather than an assertion.
                Assert.Equal(CampaignActionState.Available, Hex<CampaignMissionButton>("c1m1").Data.State);
                Assert.Equal(CampaignActionState.Unavailable, Hex<CampaignMissionButton>("c1m2").Data.State);
                Assert.Equal(CampaignActionState.Unavailable, Hex<CampaignRewardButton>("c1r1").Data.State);
                Assert.Contains("CampaignNameText  Text \"First Campaign\"", game.Tree("Campaigns"));
                // Exactly two sector panels exist, and only one has its Lock child active: the
                // sector whose opening level is above a new player's level.
                var sectors = Object.FindObjectsOfType<CampaignGroupPanel>();
                Assert.Equal(2, sectors.Length);
                Assert.Single(sectors, s => s.transform.Find("Lock").gameObject.activeSelf);
                Assert.Contains("LockText  Text \"Opens at level 5\"", game.Tree("SectorsContent"));

                // Next moves to the following campaign, and on the last one the Next button is no
                // longer interactable. Prev goes back to the first campaign.
                game.Run("click Campaigns/NextButton");
                Assert.Contains("CampaignNameText  Text \"Deep Space\"", game.Tree("Campaigns"));
                Assert.Contains("NextButton  Button (not interactable)", game.Tree("Campaigns"));
                game.Run("click Campaigns/PrevButton");
                Assert.Contains("CampaignNameText  Text \"First Campaign\"", game.Tree("Campaigns"));
            }
        }

        /// <summary>
        /// Each refusal leaves a popup and no mission. The empty slot comes first, then a bought
        /// but unfitted hull, and only a Ready ship reaches MissionPrepareMenu.
        /// </summary>
        [Fact]
        public void MissionStartIsGuardedUntilTheShipIsReadyThenThePreparationShowsTheEnemyAndAbortReturns()
        {
            using (var game = Setup.Veteran())
            {
                game.Run("click CampaignsButton");
                ClickHex<CampaignMissionButton>("c1m1");
                Assert.Contains("There is no ship in this slot", game.Tree("PopupManager"));
                Setup.ClosePopups(game);

                // The Corvette hull is bought but not fitted, so the slot holds a ship that is not
                // finished. The wait of 3 lets the purchase complete before the return to the
                // campaign tab.
                game.Run("click ShipyardButton");
                game.Run("click BuyShipButton");
                game.Run("click BuyUI/Categories/Corvette");
                game.Run("click BuyUI/BuyNewShipUI/Buy");
                game.Run("wait 3");
                game.Run("click CampaignsButton");
                ClickHex<CampaignMissionButton>("c1m1");
                Assert.Contains("This ship is not finished", game.Tree("PopupManager"));
                Setup.ClosePopups(game);

                game.Run("click ShipyardButton");
                // A ship already exists, so BuildReadyShip skips the purchase and only fits
                // modules.
                Setup.BuildReadyShip(game);
                game.Run("click CampaignsButton");
                ClickHex<CampaignMissionButton>("c1m1");
                // The preparation screen loads asynchronously, so the test polls for its Fight
                // button for up to 30 before reading the tree.
                game.WaitFor(() => TestGame.Find("MissionPrepareMenu/FightButton") != null, 30, "the preparation screen");
                var screen = game.Tree("MissionPrepareMenu");
                Assert.Contains("EnemyNameText  Text \"Pirate Scout\"", screen);
                Assert.Contains("Ballistic  Slider 0.5", screen);
                Assert.Contains("Armor  Slider 0.5", screen);

                // Abort must clear CurrentMission. Boot waits for the menu to come back before the
                // check.
                game.Run("click MissionPrepareMenu/AbortButton");
                game.Boot();
                Assert.Null(Service.CurrentMission);
            }
        }

        [Fact]
        public void WonMissionIsCompletedOpensItsRewardAndTheNextMissionAndSurvivesARestart()
        {
            // The test uses try/finally instead of using because Restart hands back a new
            // TestGame. Reassigning game lets the finally dispose the instance that is live at the
            // end.
            var game = Setup.Veteran();
            try
            {
                Setup.BuildReadyShip(game);
                game.Run("click CampaignsButton");
                ClickHex<CampaignMissionButton>("c1m1");
                game.WaitFor(() => TestGame.Find("MissionPrepareMenu/FightButton") != null, 30, "the preparation screen");
                game.Run("click MissionPrepareMenu/FightButton");
                // BattleManager reports the result to the campaign at the battle's end.
                game.WaitFor(() => Service.CurrentMission == null, 180, "the battle's end");
                game.Run("wait 3");
                Assert.Contains("VictoryTopSprite", game.Tree("BattleResultPopup"));
                game.Run("click BattleResultPopup/OkButton");
                game.Boot();

                game.Run("click CampaignsButton");
                // A win marks the mission Completed and opens both its reward and the next
                // mission.
                Assert.Equal(CampaignActionState.Completed, Hex<CampaignMissionButton>("c1m1").Data.State);
                Assert.Equal(CampaignActionState.Available, Hex<CampaignRewardButton>("c1r1").Data.State);
                Assert.Equal(CampaignActionState.Available, Hex<CampaignMissionButton>("c1m2").Data.State);

                // After the restart the states come back from the stored profile, which shows that
                // the win was persisted and not only held in memory.
                game = game.Restart();
                game.Boot();
                game.Run("click CampaignsButton");
                Assert.Equal(CampaignActionState.Completed, Hex<CampaignMissionButton>("c1m1").Data.State);
                Assert.Equal(CampaignActionState.Available, Hex<CampaignMissionButton>("c1m2").Data.State);
            }
            finally
            {
                game.Dispose();
            }
        }

        /// <summary>
        /// PlayBattle damages the ship, so the repair time is positive. A start at that moment
        /// shows NeedToRepairPopup and never sets CurrentMission.
        /// </summary>
        [Fact]
        public void MissionWaitsForTheShipsRepairAfterABattle()
        {
            using (var game = Setup.Veteran())
            {
                Setup.BuildReadyShip(game);
                Setup.PlayBattle(game);
                Assert.True(Shipyard.Instance.GetTimeToRepair(0) > 0);

                game.Run("click CampaignsButton");
                ClickHex<CampaignMissionButton>("c1m1");
                Assert.Contains("NeedToRepairPopup(Clone)", game.Tree("PopupManager"));
                Assert.Null(Service.CurrentMission);
            }
        }

        [Fact]
        public void TakenRewardsPayAndShrinkTheSummaryAndTheLastOneCompletesTheCampaignAndOpensTheNext()
        {
            using (var game = Setup.Veteran())
            {
                // The missions are won through the service, with no battles. The summary then
                // totals the untaken rewards at 650, and taking c1r1 pays 150 soft and 50
                // experience, leaving 500.
                foreach (var mission in new[] { "c1m1", "c1m2", "c1m3" })
                    WinMission(game, "c1", mission);
                var soft = Data.PlayerData.Instance.SoftCurrency;
                var experience = Data.PlayerData.Instance.PlayerExperience;
                game.Run("click CampaignsButton");
                Assert.Contains("SummarySoftCurrency  Text \"650\"", game.Tree("CampaignSummaryPanel"));

                ClickHex<CampaignRewardButton>("c1r1");
                game.Run("wait 1");
                Assert.Equal(soft + 150, Data.PlayerData.Instance.SoftCurrency);
                Assert.Equal(experience + 50, Data.PlayerData.Instance.PlayerExperience);
                Assert.Equal(CampaignActionState.Completed, Hex<CampaignRewardButton>("c1r1").Data.State);
                Assert.Contains("SummarySoftCurrency  Text \"500\"", game.Tree("CampaignSummaryPanel"));

                ClickHex<CampaignRewardButton>("c1r2");
                game.Run("wait 1");
                // One opened hex is still to take: the campaign goes on.
                Assert.Contains("CampaignNameText  Text \"First Campaign\"", game.Tree("Campaigns"));

                // The last reward brings the paid soft currency to 650, which means c1r2 and c1r3
                // paid 500 together. The campaign is then marked completed and the view moves on
                // to the next campaign.
                ClickHex<CampaignRewardButton>("c1r3");
                game.Run("wait 1");
                Assert.Equal(soft + 650, Data.PlayerData.Instance.SoftCurrency);
                Assert.True(Service.GetCampaignData("c1").IsCompleted);
                Assert.Contains("CampaignNameText  Text \"Second Campaign\"", game.Tree("Campaigns"));
                Assert.Equal(CampaignActionState.Available, Hex<CampaignMissionButton>("c2m1").Data.State);
                // The first campaign's hexes are no longer shown, so the lookup for c1m1 finds
                // nothing.
                Assert.Null(Hex<CampaignMissionButton>("c1m1"));
            }
        }

        /// <summary>
        /// The guide is destroyed directly rather than closed. Its absence after the restart shows
        /// that the first showing was recorded in the profile.
        /// </summary>
        [Fact]
        public void CampaignGuideShowsOnlyTheFirstTime()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                game.Run("click CampaignsButton");
                Assert.Contains("CampaignGuidePopupCPrefab(Clone)", game.Tree("PopupManager"));
                Object.Destroy(TestGame.Find("CampaignGuidePopupCPrefab(Clone)"));

                using (var again = game.Restart())
                {
                    again.Boot();
                    again.Run("click CampaignsButton");
                    Assert.DoesNotContain("CampaignGuidePopup", again.Tree("PopupManager"));
                }
            }
        }

        /// <summary>
        /// From any origin, each of the six neighbours lies one unit away, to 4 decimal places.
        /// Adding 3 to a direction gives the opposite direction, so stepping out and back returns
        /// to the origin.
        /// </summary>
        [Fact]
        public void HexCoordNeighboursAreOneUnitAwayAndOppositeDirectionsCancel()
        {
            var origin = new HexCoord(2, -1);
            for (var direction = 0; direction < 6; direction++)
            {
                var neighbour = origin.Neighbor(direction);
                Assert.Equal(1f, (neighbour.Position() - origin.Position()).magnitude, 4);
                Assert.Equal(origin, neighbour.Neighbor(direction + 3));
            }
            // Directions wrap modulo 6, negative ones included: 6 gives the same neighbour as 0,
            // and -1 gives the same as 5.
            Assert.Equal(origin.Neighbor(0), origin.Neighbor(6));
            Assert.Equal(origin.Neighbor(5), origin.Neighbor(-1));
            // The six directions give six distinct neighbours, so no two directions collapse onto
            // the same cell.
            Assert.Equal(6, Enumerable.Range(0, 6).Select(origin.Neighbor).Distinct().Count());
        }

        /// <summary>
        /// The first axis steps one unit to the right. A step on the second axis moves half a unit
        /// right and √3/2 (about 0.866) up.
        /// </summary>
        [Fact]
        public void HexCoordPositionDrawsHigherRowsHigherAndHalfAHexToTheRight()
        {
            Assert.Equal(new Vector2(0, 0), new HexCoord(0, 0).Position());
            Assert.Equal(new Vector2(1, 0), new HexCoord(1, 0).Position());
            var up = new HexCoord(0, 1).Position();
            Assert.Equal(0.5f, up.x, 4);
            Assert.Equal(Mathf.Sqrt(3f) / 2f, up.y, 4);
            // A negative second coordinate draws below the origin. For (3, -2) the height is -2 ×
            // 0.866, which is about -1.73.
            Assert.True(new HexCoord(3, -2).Position().y < 0);
            // Addition works component by component, (0+1, 1+1) = (1, 2), and the swapped pair (2,
            // 1) is a different coordinate.
            Assert.True(new HexCoord(1, 2) == new HexCoord(0, 1) + new HexCoord(1, 1));
            Assert.True(new HexCoord(1, 2) != new HexCoord(2, 1));
        }

        /// <summary>
        /// The service is driven directly, with no UI. Only one mission can run at a time, and a
        /// loss leaves every state as it was.
        /// </summary>
        [Fact]
        public void LostMissionChangesNothingAndTheLastMissionNeverOpens()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                Service.StartMission("c1", "c1m1");
                // xUnit's Assert.Throws requires the exact type, so the service must throw
                // System.Exception itself and not a subclass.
                Assert.Throws<System.Exception>(() => Service.StartMission("c1", "c1m2"));
                Service.CompleteMission(false);
                game.Run("wait 1");
                Assert.Equal(CampaignActionState.Available, Action("c1", "c1m1"));
                Assert.Equal(CampaignActionState.Unavailable, Action("c1", "c1r1"));

                foreach (var mission in new[] { "c1m1", "c1m2", "c1m3" })
                    WinMission(game, "c1", mission);
                // Once the three missions are won, the last reward opens, but the campaign stays
                // incomplete while rewards remain untaken.
                Assert.Equal(CampaignActionState.Available, Action("c1", "c1r3"));
                // The last mission has no successor: it is never opened, and would only show "pilots hired".
                Assert.Equal(CampaignActionState.Unavailable, Action("c1", "c1m4"));
                Assert.Null(Service.GetNextMission("c1", "c1m4"));
                Assert.False(Service.GetCampaignData("c1").IsCompleted);
            }
        }

        /// <summary>
        /// Taking a closed reward must never call the completion callback or change the balance.
        /// The player sees a message, and no loading popup is left behind.
        /// </summary>
        [Fact]
        public void RewardNotYetOpenIsRefusedAndPaysNothing()
        {
            using (var game = Setup.Veteran())
            {
                var soft = Data.PlayerData.Instance.SoftCurrency;
                var done = false;
                Service.TakeReward("c1", "c1r1", () => done = true);
                game.Run("wait 1");

                Assert.False(done);
                Assert.Equal(soft, Data.PlayerData.Instance.SoftCurrency);
                var popups = game.Tree("PopupManager");
                Assert.Contains("The reward is not available", popups);
                Assert.DoesNotContain("LoadingPopup", popups);
            }
        }

        [Fact]
        public void LevelLockedSectorOpensWhenThePlayerReachesItsLevel()
        {
            // Veteran(2) leaves the player below the sector's opening level, yet the sector's
            // hexes exist, so c3m1 is found even while it is locked.
            using (var game = Setup.Veteran(2))
            {
                game.Run("click CampaignsButton");
                Assert.Contains("LockText  Text \"Opens at level 5\"", game.Tree("SectorsContent"));
                var sector = Hex<CampaignMissionButton>("c3m1").GetComponentInParent<CampaignGroupPanel>();
                Assert.True(sector.transform.Find("Lock").gameObject.activeSelf);

                // Here the level is set outright to 5 instead of being raised. On the next boot
                // the lock is gone and c3m1 is open.
                using (var again = game.RestartWithProfile(p => p["level"] = 5))
                {
                    again.Boot();
                    again.Run("click CampaignsButton");
                    sector = Hex<CampaignMissionButton>("c3m1").GetComponentInParent<CampaignGroupPanel>();
                    Assert.False(sector.transform.Find("Lock").gameObject.activeSelf);
                    Assert.Equal(CampaignActionState.Available, Hex<CampaignMissionButton>("c3m1").Data.State);
                }
            }
        }

        [Fact]
        public void MissionDialogTappedWhileSlidingOutShowsTheNextPhraseAndStays()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                // The two phrases are shown one after the other. The wait of 2 lets the first
                // phrase finish appearing before the Escape.
                PopupManager.Instance.ShowDialogs(new List<PhraseSettings> { new PhraseSettings { TextId = "%TUTORIAL_2%" }, new PhraseSettings { TextId = "%TUTORIAL_3%" } });
                game.Run("wait 2");
                // Escape starts the slide-out; a tap during it brings the next phrase, which stays.
                game.Run("key Escape");
                game.Run("click DialogPopupPrefab(Clone)");
                game.Run("wait 1");
                // The check runs one second after the tap, which proves that the second phrase was
                // not carried off by the slide-out already under way.
                Assert.Contains("Text \"[BOTTOM]Your new ship is empty. Tap Build to fit it out.\"", game.Tree("DialogPopupPrefab(Clone)"));
            }
        }

        /// <summary>
        /// The service is resolved again on every use, so after a Restart it always belongs to the
        /// game that is running.
        /// </summary>
        private static CampaignService Service => Zenject.ProjectContext.Instance.Container.Resolve<CampaignService>();

        /// <summary>
        /// Reads the state from the campaign's data, not from the UI. An id that is not among the
        /// campaign's actions counts as Unavailable.
        /// </summary>
        private static CampaignActionState Action(string campaign, string id)
        {
            var action = Service.GetCampaignData(campaign).Actions.FirstOrDefault(a => a.Id == id);
            return action == null ? CampaignActionState.Unavailable : action.State;
        }

        /// <summary>Every hex object is named after its prefab; the hex is told by its settings' id.</summary>
        private static T Hex<T>(string id) where T : AbstractCampaignActionButton
        {
            // Unity's FindObjectsOfType returns only active objects, so hexes that are hidden or
            // not yet built are never found, and the result is null.
            return Object.FindObjectsOfType<T>().FirstOrDefault(h => HexId(h) == id);
        }

        /// <summary>
        /// Any other button type gives null, which never equals an id, so such buttons never match.
        /// </summary>
        private static string HexId(AbstractCampaignActionButton hex)
        {
            switch (hex)
            {
                case CampaignMissionButton mission: return mission.Settings.Id;
                case CampaignRewardButton reward: return reward.Settings.Id;
                default: return null;
            }
        }

        /// <summary>A tap on the hex, then time for the popup it opens to type its text.</summary>
        private static void ClickHex<T>(string id) where T : AbstractCampaignActionButton
        {
            // The test fails with the hex id when Ui.Click reports that the tap did not land.
            // World.Run(3) then advances the game before the caller reads any popup.
            Assert.True(Ui.Click(Hex<T>(id).gameObject), "a tap on " + id);
            World.Run(3);
        }

        /// <summary>A mission won as BattleManager reports it at the battle's end.</summary>
        private static void WinMission(TestGame game, string campaign, string mission)
        {
            // StartMission throws while another mission runs, so each mission must complete before
            // the next one starts. The wait of up to 10 covers a state update that arrives later.
            Service.StartMission(campaign, mission);
            Service.CompleteMission(true);
            game.WaitFor(() => Action(campaign, mission) == CampaignActionState.Completed, 10, mission + " won");
        }
    }

    /// <summary>Players that the jobs of issues 6 and 7 start from.</summary>
    internal static class Setup
    {
        /// <summary>
        /// A player past the tutorial: a new player's level raised by <paramref name="levels"/> (to 5 by default; 3 and up
        /// skips the tutorial) where the server stand-in keeps the profile, after <paramref name="profile"/> changed it
        /// there too (for what takes long to play: a rating, a chest); the game starts again and loads that profile.
        /// </summary>
        public static TestGame Veteran(int levels = 4, System.Action<JObject> profile = null)
        {
            // The first boot creates a new player's profile. The lambda then adds the levels to
            // the level stored there and runs the caller's change afterwards, so that change can
            // override the level too.
            var game = TestGame.Start();
            game.Boot();
            game = game.RestartWithProfile(p =>
            {
                p["level"] = (int) p["level"] + levels;
                profile?.Invoke(p);
            });
            game.Boot();
            return game;
        }

        /// <summary>
        /// Buys the Scout if the slot is empty, then fits it with an engine, a reactor and two cannons (its armour comes with
        /// it) and accepts the build. The module buttons share one name, so they are taken by their order in the picker:
        /// Ballistic1x1, Reactor1x1, Engine1x1, Armor1x1.
        /// </summary>
        public static void BuildReadyShip(TestGame game)
        {
            // The purchase happens only when no ship exists, so the method also works for a player
            // who already owns a hull.
            if (Shipyard.Instance.GetActualShipsCount() == 0)
            {
                game.Run("click BuyShipButton");
                game.Run("click BuyUI/Categories/Corvette");
                game.Run("click BuyUI/BuyNewShipUI/Buy");
                game.Run("wait 3");
            }
            game.Run("click EditShipButton");
            game.Run("wait 2");
            // Buttons are taken by their order in the picker: index 2 (the engine) goes to
            // Cell_1_0 and index 1 (the reactor) to Cell_1_1. Index 0 is dragged twice to place
            // both cannons.
            var buttons = Host.Commands.FindAll("ContainerRectTransform/ModuleButtonPrefab(Clone)").ToList();
            Place(game, buttons[2], "Cell_1_0");
            Place(game, buttons[1], "Cell_1_1");
            Place(game, buttons[0], "Cell_1_2");
            Place(game, buttons[0], "Cell_1_3");
            game.Run("click BuildUI/CostPanel/Accept");
            game.Run("wait 3");
            // The final check makes later mission starts pass the ready-ship guard. A build that
            // fails stops the test here and not in a later step.
            Assert.Equal(Shipyard.SlotReadyStatus.Ready, Shipyard.Instance.CurrentShipReadyStatus);
        }

        /// <summary>A battle against the matchmaker's opponent from the yard's Battle button, to the result's OK (a new
        /// ship's blueprint that a level-up unlocks shown first).</summary>
        public static void PlayBattle(TestGame game)
        {
            // ClosePopups asserts that none remain, so the battle always starts from an empty
            // popup layer.
            ClosePopups(game);
            game.Run("click BattleButton");
            // The opponent screen counts as ready only once RerollScene is active and the doors
            // have opened. The wait is up to 30.
            game.WaitFor(() => SceneManager.GetActiveScene().name == "RerollScene" && UI.Doors.Instance.IsOpen, 30, "the opponent screen");
            game.Run("click Reroll/FightButton");
            // The result is ready when the TopImage's sprite is set, meaning victory or defeat has
            // been decided. The battle itself may take up to 180.
            game.WaitFor(() => TestGame.Find("BattleResultPopup/TopImage") != null
                && TestGame.Find("BattleResultPopup/TopImage").GetComponent<UnityEngine.UI.Image>().sprite != null, 180, "the battle's end");
            game.Run("wait 2");
            // Either the OK button becomes interactable, or a level-up's blueprint popup covers
            // it. In the second case Escape dismisses the popup before OK is clicked.
            game.WaitFor(() => TestGame.Find("BattleResultPopup/OkButton").GetComponent<UnityEngine.UI.Button>().interactable
                || Object.FindObjectOfType<UI.Popup.BlueprintUnlockPopup>() != null, 30, "the result's OK");
            if (Object.FindObjectOfType<UI.Popup.BlueprintUnlockPopup>() != null)
                game.Run("key Escape");
            game.Run("click BattleResultPopup/OkButton");
            // OK leads back to the menu, and Boot waits for it so that callers can click its
            // buttons at once.
            game.Boot();
        }

        /// <summary>The popups closed as their close buttons do (a message slides out first).</summary>
        public static void ClosePopups(TestGame game)
        {
            // Each popup closes through its own Close, as a tap on its close button would. The
            // wait of 1 covers the slide-out, and the check then fails on any popup that stayed
            // open.
            foreach (var popup in Object.FindObjectsOfType<UI.Popup.Popup>())
                popup.Close();
            game.Run("wait 1");
            Assert.Empty(Object.FindObjectsOfType<UI.Popup.Popup>());
        }

        private static void Place(TestGame game, GameObject button, string cell)
        {
            // The drop target is the named cell of Ship0. The wait of 1 lets the placement take
            // effect before the next drag.
            Assert.True(Ui.Drag(button, TestGame.Find("Ship0/" + cell)), "a module dragged to " + cell);
            game.Run("wait 1");
        }
    }
}

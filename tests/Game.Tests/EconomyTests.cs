/*
 * These tests check the player economy through the running game. They cover the daily quests
 * (counters, claims, the 08:00 UTC reset and the countdown), a league achievement, black market
 * access and purchases in soft currency, hard currency or a mix of both, the premium module offer,
 * and free repairs and rerolls drawn from a chest's counts. Time is moved by writing
 * PlayerData.ServerTime through SetClock. SecondsToEight works out the countdown independently so
 * the popup's timer can be compared with it. Players, ships and battles come from Setup, and Item
 * looks up the active black market panels by module name.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UI.BlackMarket;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Issue 7 (but its chests, which OffersTests covers): daily quests, achievements, the black market, the premium module offer, free repairs and rerolls.</summary>
    public class EconomyTests
    {
        // ---------------- daily quests ----------------

        [Fact]
        public void DailyPopupShowsItsTasksAndTheCountdownToEightUtcAndBattlesMoveTheCounters()
        {
            // One played battle advances the first three task counters by one each. The total
            // stays at 0/6 because nothing has been claimed yet.
            using (var game = Setup.Veteran())
            {
                Setup.BuildReadyShip(game);
                Setup.PlayBattle(game);

                game.Run("click DailyQuestButton");
                var popup = game.Tree("DailyActivitiesPopup(Clone)");
                Assert.Equal(7, Object.FindObjectsOfType<DailyTask>().Length);
                // The expected timer goes through the game's own formatter, so only the number of
                // seconds is being tested, not its format.
                Assert.Contains("TimerText  Text \"" + Utils.StringUtil.TimeToString(SecondsToEight()) + "\"", popup);
                Assert.Contains("Counter  Text \"1/12\"", game.Tree("DailyTask1"));
                Assert.Contains("Counter  Text \"1/5\"", game.Tree("DailyTask2"));
                Assert.Contains("Counter  Text \"1/3\"", game.Tree("DailyTask3"));
                Assert.Contains("Counter  Text \"0/1\"", game.Tree("DailyTask5"));
                Assert.Contains("Counter  Text \"0/6\"", game.Tree("DailyTaskTotal"));
            }
        }

        [Fact]
        public void DoneDailyTaskIsClaimedThroughTheServerOnce()
        {
            using (var game = Setup.Veteran())
            {
                // Taking the free bundle fills DailyTask7 to 1/1, which enables its claim button.
                game.Run("click FreeBundleButton");
                Setup.ClosePopups(game);
                var hard = Data.PlayerData.Instance.HardCurrency;

                game.Run("click DailyQuestButton");
                // In the dumped tree the claim button is followed by the counter, so this single
                // string proves both that the button is interactable and that the task is done.
                Assert.Contains("ButtonClaim  Button (interactable)\n  Counter  Text \"1/1\"", game.Tree("DailyTask7"));
                game.Run("click DailyTask7/ButtonClaim");
                game.Run("wait 1");

                // Claiming pays 2 hard currency and counts one task toward the total, which moves
                // to 1/6. When the popup is reopened, the claim button is replaced by Completed,
                // so a second claim is impossible.
                Assert.Contains("HardCount  Text \"2\"", game.Tree("DailyCompletePopup(Clone)"));
                Assert.Equal(hard + 2, Data.PlayerData.Instance.HardCurrency);
                Assert.Contains("Counter  Text \"1/6\"", game.Tree("DailyTaskTotal"));
                Setup.ClosePopups(game);
                game.Run("click DailyQuestButton");
                Assert.DoesNotContain("ButtonClaim", game.Tree("DailyTask7"));
                Assert.Contains("Completed", game.Tree("DailyTask7"));
            }
        }

        [Fact]
        public void AllDailyTasksDoneGiveTheTotalRewardOnce()
        {
            using (var game = Setup.Veteran())
            {
                var soft = Data.PlayerData.Instance.SoftCurrency;
                game.Run("click DailyQuestButton");
                // The game's own cheat: every quest done and claimed.
                DailyQuestMonitor.Instance.CompleteDaily();
                // CompleteDaily has finished and claimed every task, so the total's claim button
                // is the only thing left to take.
                game.Run("click DailyTaskTotal/ButtonClaim");
                game.Run("wait 1");

                // The game prints the 2000 soft currency with a dot as the thousands separator.
                Assert.Contains("SoftCount  Text \"2.000\"", game.Tree("DailyCompletePopup(Clone)"));
                Assert.Equal(soft + 2000, Data.PlayerData.Instance.SoftCurrency);
                Setup.ClosePopups(game);
                game.Run("click DailyQuestButton");
                Assert.Contains("ButtonClaim  Button (not interactable)\n  Completed", game.Tree("DailyTaskTotal"));
            }
        }

        [Fact]
        public void DailyResetComesAtEightUtcOnceADayAndClearsCountersAndClaims()
        {
            using (var game = Setup.Veteran())
            {
                game.Run("click DailyQuestButton");
                DailyQuestMonitor.Instance.CompleteDaily();
                // The next 08:00 (the login has reset the new player's quests).
                var eight = DailyQuestMonitor.Instance.GetCurrentDate().AddSeconds(SecondsToEight());

                // The clock is set 3 seconds before the reset, and after 1 second the reset is
                // still ahead, so the counter keeps the 20 that CompleteDaily set.
                SetClock(eight.AddSeconds(-3));
                game.Run("wait 1");
                Assert.Equal(20, Achievements.Instance.Get("Daily20Battles"));

                // The game clock keeps running, so 4 more seconds passes 08:00. The counters and
                // claims reset, and the countdown restarts just under 24 hours, as the prefix
                // "23:59:5" shows.
                game.Run("wait 4");
                Assert.Equal(0, Achievements.Instance.Get("Daily20Battles"));
                Assert.Equal(0, Achievements.Instance.Get("DailyQuestComplete7"));
                Assert.Contains("Counter  Text \"0/12\"", game.Tree("DailyTask1"));
                Assert.Contains("TimerText  Text \"23:59:5", game.Tree("DailyActivitiesPopup(Clone)"));

                // Later that day the counters keep what is played.
                Achievements.Instance.Set("Daily20Battles", 4);
                SetClock(eight.AddHours(12));
                game.Run("wait 1");
                Assert.Equal(4, Achievements.Instance.Get("Daily20Battles"));
            }
        }

        [Fact]
        public void DailyCountersAndTheirResetSurviveARestart()
        {
            // The test uses try/finally instead of using because each Restart replaces game, and
            // the finally disposes the instance that is live at the end.
            var game = Setup.Veteran();
            try
            {
                game.Run("click FreeBundleButton");
                game.Run("wait 1");

                game = game.Restart();
                game.Boot();
                game.Run("click DailyQuestButton");
                Assert.Contains("Counter  Text \"1/1\"", game.Tree("DailyTask7"));

                // Midnight tomorrow plus 8 hours is the next 08:00 whatever the current hour, so a
                // reset is due. The restart that follows proves the reset was stored with the
                // profile.
                SetClock(DailyQuestMonitor.Instance.GetCurrentDate().Date.AddDays(1).AddHours(8));
                game.Run("wait 1");
                game = game.Restart();
                game.Boot();
                game.Run("click DailyQuestButton");
                Assert.Contains("Counter  Text \"0/1\"", game.Tree("DailyTask7"));
            }
            finally
            {
                game.Dispose();
            }
        }

        [Fact]
        public void DailyQuestsResetAfterAMissedDay()
        {
            var day = DateTime.UtcNow.Date.AddDays(1);
            // The last reset at 10:00 tomorrow, so that nothing is due at login, and progress since.
            var game = Setup.Veteran(4, p =>
            {
                // The profile keeps the achievements as JSON inside a string, so it is parsed,
                // edited and written back as a string. The reset date uses the culture's "G"
                // format.
                var achievements = JObject.Parse((string)p["achievements"]);
                achievements["dailyQuestData"]["resetDayQuest"] = day.AddHours(10).ToString("G");
                achievements["values"]["Daily20Battles"] = 5;
                p["achievements"] = achievements.ToString();
            });
            try
            {
                game.Run("click DailyQuestButton");
                Assert.Contains("Counter  Text \"5/12\"", game.Tree("DailyTask1"));

                // Two days on at 00:57: that day's 08:00 is ahead, the day before's has passed.
                SetClock(day.AddDays(2).AddMinutes(57));
                game.Run("wait 1");
                Assert.Contains("Counter  Text \"0/12\"", game.Tree("DailyTask1"));
            }
            finally
            {
                game.Dispose();
            }
        }

        [Fact]
        public void DailyCountdownRunsToTheComingEightOClockUtc()
        {
            using (var game = Setup.Veteran())
            {
                game.Run("click DailyQuestButton");
                var day = DailyQuestMonitor.Instance.GetCurrentDate().Date;

                // At 20:30 the coming 08:00 is the next day's, 11 hours 30 minutes ahead.
                SetClock(day.AddHours(20.5));
                game.Run("wait 0.1");
                Assert.Contains("TimerText  Text \"11:30:00\"", game.Tree("DailyActivitiesPopup(Clone)"));

                // At 07:59 one minute is left, and the timer drops the hour field, showing "1:00".
                SetClock(day.AddHours(7).AddMinutes(59));
                game.Run("wait 0.1");
                Assert.Contains("TimerText  Text \"1:00\"", game.Tree("DailyActivitiesPopup(Clone)"));
            }
        }

        // ---------------- achievements ----------------

        [Fact]
        public void LeagueAchievementUnlocksWithAToastAndTheListShowsIt()
        {
            // One win short of the iron league (25).
            using (var game = Setup.Veteran(4, profile => profile["rating"] = 20))
            {
                // The battle is expected to be a win that lifts the rating to the league's
                // threshold. The toast appears in the Achievements object, and IsUnlocked confirms
                // it in the data.
                Setup.BuildReadyShip(game);
                Setup.PlayBattle(game);

                Assert.True(Achievements.Instance.IsUnlocked("lei"));
                Assert.Contains("Text  Text \"Iron League\"", game.Tree("Achievements"));

                Setup.ClosePopups(game);
                game.Run("click ProfileButton");
                game.Run("click AchievementsButton");
                var list = game.Tree("AchievementList");
                // The #1 and #2 suffixes in the tree dump tell apart template clones that share a
                // name: the unlocked league comes first and the next one is shown locked.
                Assert.Contains("AchievementTemplate(Clone)#1  Image UnlockedAchievement\n        Title  Text \"Iron League\"", list);
                Assert.Contains("AchievementTemplate(Clone)#2  Image LockedAchievement\n        Title  Text \"Bronze League\"", list);
            }
        }

        // ---------------- black market ----------------

        [Fact]
        public void BlackMarketOpensAtItsLevel()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                // For a new player the button is not interactable. Calling GoToBlackMarket
                // directly still leaves the player on PlayerMenu, so the level check is inside the
                // method itself.
                Assert.Contains("BlackMarketButton  Button (not interactable)", game.Tree("Buttons"));
                game.Run("call BlackMarketButton BlackMarketButton.GoToBlackMarket");
                game.Run("wait 2");
                Assert.Equal("PlayerMenu", SceneManager.GetActiveScene().name);
            }
            using (var game = Setup.Veteran(2))
            {
                Assert.Contains("BlackMarketButton  Button (interactable)", game.Tree("Buttons"));
                game.Run("call BlackMarketButton BlackMarketButton.GoToBlackMarket");
                // Boot with a scene name waits for the black market scene before its panels are
                // searched.
                game.Boot("BlackMarket");
                Assert.NotEmpty(Object.FindObjectsOfType<ItemPanel>());
            }
        }

        [Fact]
        public void BuyingAModuleForSoftOrHardUnlocksItsTech()
        {
            using (var game = Setup.Veteran())
            {
                var player = Data.PlayerData.Instance;
                var soft = player.SoftCurrency;
                var hard = player.HardCurrency;
                game.Run("call BlackMarketButton BlackMarketButton.GoToBlackMarket");
                game.Boot("BlackMarket");

                // A soft-currency purchase costs 1000. The bought module's panel is hidden, so
                // Item, which only looks at active panels, returns null for it.
                Item("Ballistic1x2").BuyItemForSoft();
                game.Run("wait 1");
                Assert.Contains("Ballistic1x2", player.TechUnlocks);
                Assert.Equal(soft - 1000, player.SoftCurrency);
                Assert.Null(Item("Ballistic1x2"));
                // The panels moved up one: the one that priced Scrap1x1 in hard currency now holds a locked module.
                Assert.False(Item("HeavyArmor2x2").transform.Find("HardPriceRoot").gameObject.activeSelf);

                // The next two modules above the player's level are offered for hard currency only.
                Assert.True(Item("Shotgun1x1").IsAvailableByHardCost);
                // The hard-currency price is 50. Both unlocks must still be there after the
                // restart.
                Item("Shotgun1x1").BuyItemForHard();
                game.Run("wait 1");
                Assert.Contains("Shotgun1x1", player.TechUnlocks);
                Assert.Equal(hard - 50, player.HardCurrency);

                using (var again = game.Restart())
                {
                    again.Boot();
                    Assert.Contains("Ballistic1x2", Data.PlayerData.Instance.TechUnlocks);
                    Assert.Contains("Shotgun1x1", Data.PlayerData.Instance.TechUnlocks);
                }
            }
        }

        [Fact]
        public void ShortSoftCurrencyOffersTheRestForHardAndShortHardOpensItsPopup()
        {
            // With 500 soft and 20 hard, the module costs more soft than the player holds. The
            // popup offers to spend all 500 and cover the rest with GetHardCost(500).
            using (var game = Setup.Veteran(4, profile => { profile["softCurrency"] = 500; profile["hardCurrency"] = 20; }))
            {
                game.Run("call BlackMarketButton BlackMarketButton.GoToBlackMarket");
                game.Boot("BlackMarket");

                Item("Ballistic1x2").BuyItemForSoft();
                game.Run("wait 1");
                var offer = game.Tree("NotEnoughSoftPopupPrefab(Clone)");
                var hardCost = Item("Ballistic1x2").Module.GetHardCost(500);
                Assert.Contains("Spend all your 500 credits and pay the rest with " + hardCost + " celestium?", offer);
                // Accepting the offer leaves 0 soft currency and takes exactly the quoted hard
                // cost.
                game.Run("call NotEnoughSoftPopupPrefab(Clone) NotEnoughSoftPopup.OnYesButton");
                game.Run("wait 1");
                Assert.Contains("Ballistic1x2", Data.PlayerData.Instance.TechUnlocks);
                Assert.Equal(0, Data.PlayerData.Instance.SoftCurrency);
                Assert.Equal(20 - hardCost, Data.PlayerData.Instance.HardCurrency);

                // At most 20 hard currency is left, which is below the 50 the module costs, so the
                // purchase stops at the NotEnoughHard popup with no unlock.
                Item("Shotgun1x1").BuyItemForHard();
                game.Run("wait 1");
                Assert.Contains("NotEnoughHardPopupPrefab(Clone)", game.Tree("PopupManager"));
                Assert.DoesNotContain("Shotgun1x1", Data.PlayerData.Instance.TechUnlocks);
            }
        }

        // ---------------- premium module ----------------

        [Fact]
        public void PremiumModuleIsOfferedOnceOnReachingItsLevel()
        {
            // An experience of 2199 puts the login level at 3, with no level-up. The battle's
            // experience then reaches level 4, which triggers the offer.
            using (var game = Setup.Veteran(2, p => p["experience"] = 2199))
            {
                // Level 3 came with the login, no level-up: no offer, not even on the menu's next load.
                ReloadMenu(game);
                Assert.Null(TestGame.Find("PremiumModulePopup(Clone)"));

                // A battle's experience reaches level 4; the offer shows back in the menu.
                Setup.BuildReadyShip(game);
                Setup.PlayBattle(game);
                Assert.Equal(4, Data.PlayerData.Instance.PlayerLevel);
                Assert.Contains("NameText  Text \"Piercing1x2\"", game.Tree("PremiumModulePopup(Clone)"));
                // After a visit to the black market and a return to the menu, the popup is gone,
                // so the offer is shown only once.
                game.Run("click PremiumModulePopup(Clone)/GoToBlackMarket");
                game.Boot("BlackMarket");
                game.Run("click BlackMarket/QuitButton");
                game.Boot();
                Assert.Null(TestGame.Find("PremiumModulePopup(Clone)"));
            }
        }

        // ---------------- free repairs and rerolls ----------------

        [Fact]
        public void FreeRepairAndFreeRerollSpendTheChestsCounts()
        {
            // The chest started an hour ago, and its bundle is marked taken. It holds two free
            // repairs and two free rerolls.
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            using (var game = Setup.Veteran(4, profile => profile["freeOffers"] = new JObject
            {
                ["freeOffers"] = new JArray(new JObject { ["id"] = "gift.level3", ["taken"] = true }),
                ["chests"] = new JArray(new JObject
                {
                    ["bundleId"] = "gift.level3", ["timeOfStart"] = now - 3600, ["lastOpenedTime"] = now - 3600,
                    ["freeRepairsCountLeft"] = 2, ["freeOpponentsAvoidLeft"] = 2,
                }),
            }))
            {
                // The free repair button appears only once the ship actually needs a repair.
                Assert.Null(TestGame.Find("FreeRepairButton"));
                Setup.BuildReadyShip(game);
                Setup.PlayBattle(game);
                Assert.True(Shipyard.Instance.GetTimeToRepair(0) > 0);
                Assert.Contains("FreeRepairButton  Button (interactable)\n      Text  Text \"Free: 2/2\"", game.Tree("RepairTimer"));

                // One free repair finishes the repair at once, hides the button and takes one from
                // the chest's count.
                game.Run("click RepairTimer/Container/FreeRepairButton");
                game.Run("wait 1");
                Assert.True(Shipyard.Instance.GetTimeToRepair(0) <= 0);
                Assert.Null(TestGame.Find("FreeRepairButton"));
                Assert.Equal(1, Data.PlayerData.Instance.FreeOffers.Chests.Single().FreeRepairsCountLeft);

                Setup.ClosePopups(game);
                game.Run("click BattleButton");
                game.WaitFor(() => SceneManager.GetActiveScene().name == "RerollScene" && UI.Doors.Instance.IsOpen, 30, "the opponent screen");
                // The enemy's name is recorded before the reroll, so the check after it proves
                // that a different opponent was drawn.
                var enemy = TestGame.Find("Reroll/EnemyNameText").GetComponent<UnityEngine.UI.Text>().text;
                Assert.Contains("FreeRerollButton  Button (interactable)\n    Text  Text \"Free: 2/2\"", game.Tree("Reroll"));
                game.Run("click Reroll/FreeRerollButton");
                game.Run("wait 2");
                Assert.Equal(1, Data.PlayerData.Instance.FreeOffers.Chests.Single().FreeOpponentsAvoidLeft);
                Assert.Contains("FreeRerollButton  Button (interactable)\n    Text  Text \"Free: 1/2\"", game.Tree("Reroll"));
                Assert.NotEqual(enemy, TestGame.Find("Reroll/EnemyNameText").GetComponent<UnityEngine.UI.Text>().text);
            }
        }

        // ---------------- helpers ----------------

        private static ItemPanel Item(string module) => Object.FindObjectsOfType<ItemPanel>().FirstOrDefault(i => i.gameObject.activeInHierarchy && i.Module.name == module);

        /// <summary>The game's clock (the server's time, which runs on between replies) set to a UTC time.</summary>
        private static void SetClock(DateTime utc)
        {
            // SpecifyKind marks the time as UTC, so the DateTimeOffset constructor applies no
            // local offset to it.
            Data.PlayerData.Instance.ServerTime = new DateTimeOffset(DateTime.SpecifyKind(utc, DateTimeKind.Utc)).ToUnixTimeSeconds();
        }

        /// <summary>
        /// From 08:00 on, the target is midnight plus 32 hours, which is tomorrow's 08:00. Before
        /// 08:00 it is today's. For example, at 20:30 the result is 41400 seconds, and the cast
        /// drops any fraction.
        /// </summary>
        private static long SecondsToEight()
        {
            var now = DailyQuestMonitor.Instance.GetCurrentDate();
            var eight = now.Date.AddHours(now.Hour >= 8 ? 32 : 8);
            return (long)(eight - now).TotalSeconds;
        }

        /// <summary>The menu loaded again, as after a trip to the black market.</summary>
        private static void ReloadMenu(TestGame game)
        {
            // The doors close and load the menu scene again. The test waits up to 10 for them to
            // close, and Boot waits for the menu.
            UI.Doors.Instance.CloseAndChangeScene("PlayerMenu");
            game.WaitFor(() => !UI.Doors.Instance.IsOpen, 10, "the doors to close");
            game.Boot();
        }
    }
}

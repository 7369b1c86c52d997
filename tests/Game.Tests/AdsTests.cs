using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Advertisement;
using EngineStub;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SdkStub;
using UnityEngine;
using Utils.PushNotification;
using Utils.PushNotification.PluginWrapper;
using Xunit;

namespace Game.Tests
{
    /// <summary>Issue 9: ads, analytics, reminders, social sign-in and links.</summary>
    public class AdsTests
    {
        /// <summary>A scout with one gun, engine and reactor: the tutorial's first enemy.</summary>
        private const string Scout = "{\"blueprint\":\"Scout\",\"modules\":[{\"id\":\"Engine1x1\",\"x\":1,\"y\":0},"
            + "{\"id\":\"Reactor1x1\",\"x\":1,\"y\":1},{\"id\":\"Ballistic1x1\",\"x\":1,\"y\":2}]}";

        // ---------------- jobs ----------------

        [Fact]
        public void RewardedVideoForARepairTimesOutWithoutFillAndRepairsWhenWatched()
        {
            // The ship's repair ends an hour from now, so the repair timer shows and offers the
            // video repair.
            using (var game = Start(6, p => GiveShip(p, Now + 3600)))
            {
                Assert.Contains("RepairForAdButton  Button (interactable)", game.Tree("RepairTimer"));

                // No network has an ad; Unity Ads never says so, so the request runs into its 15 s timeout.
                game.Run("click RepairForAdButton");
                // The wait of 20 s leaves room for the 15 s ad timeout to run out before the
                // failure popup appears.
                game.WaitFor(() => TestGame.Find("OkPopupPrefab(Clone)") != null, 20, "the failure popup");
                Assert.Contains("The video took too long to load", game.Tree("OkPopupPrefab(Clone)"));
                Assert.Empty(AdsStandIn.Shown);
                // The timer still counts down, because a failed video must not repair the ship.
                Assert.Contains("Time  Text", game.Tree("RepairTimer"));
                game.Run("call OkPopupPrefab(Clone) GenericPopup.OnButton");

                AdsStandIn.SetFill(AdNetwork.Fyber, true);
                game.Run("click RepairForAdButton");
                game.WaitFor(() => TestGame.Find("RepairTimer/Container") == null, 5, "the repair");
                // With fill on, the repair timer's container goes away; only the second request
                // reached a network, so only one ad is recorded.
                Assert.Equal(new[] { "Fyber REWARDED_V" }, AdsStandIn.Shown);
                Assert.Null(TestGame.Find("OkPopupPrefab(Clone)"));
            }
        }

        [Fact]
        public void RerollForAVideoRerollsOnlyWhenTheVideoIsWatchedToTheEnd()
        {
            using (var game = Start(6, GiveShip))
            {
                game.Run("click BattleButton");
                // A non-empty counter text means the opponent has loaded and the reroll button is
                // ready.
                game.WaitFor(() => TestGame.Find("RerollForAdButton/CounterText") != null && Counter() != "", 10, "the opponent");
                Assert.Equal("Free: 5/5", Counter());
                AdsStandIn.SetFill(AdNetwork.Chartboost, true);

                AdsStandIn.WatchToEnd = false;
                game.Run("click RerollForAdButton");
                game.WaitFor(() => TestGame.Find("OkPopupPrefab(Clone)") != null, 5, "the interrupted popup");
                Assert.Contains("The video was stopped, so there is no reward.", game.Tree("OkPopupPrefab(Clone)"));
                Assert.Contains("RerollForAdButton  Button (interactable)", game.Tree("RerollForAdButton"));
                Assert.Equal("Free: 5/5", Counter());
                game.Run("call OkPopupPrefab(Clone) GenericPopup.OnButton");

                AdsStandIn.WatchToEnd = true;
                game.Run("click RerollForAdButton");
                game.WaitFor(() => Counter() == "Free: 4/5", 5, "the reroll");
                // The stopped video counts as shown too, so both requests appear although only the
                // second one rerolled.
                Assert.Equal(new[] { "Chartboost RewardedVideo", "Chartboost RewardedVideo" }, AdsStandIn.Shown);
            }
        }

        [Fact]
        public void InterstitialShowsOnTheConfiguredWinAndNeverForPremiumPlayers()
        {
            // A plain using block cannot hold this game, because Restart hands back a new game
            // that has to replace it; try and finally dispose whichever game is current at the
            // end.
            var game = Start(6, GiveShip, true);
            try
            {
                AdsStandIn.SetFill(AdNetwork.Fyber, true);
                // At 2 the next win is the one that shows the interstitial, after which the count
                // goes back to 0.
                PlayerPrefs.SetInt("ThreeWins", 2);
                Battle(game, () => AdsStandIn.Shown.Count > 0);
                Assert.Equal(new[] { "Fyber INTERSTITIAL" }, AdsStandIn.Shown);
                Assert.Equal(0, PlayerPrefs.GetInt("ThreeWins"));

                game = Restart(game, p => { p["isPremium"] = true; p["slots"][0]["repairEnd"] = 0; });
                AdsStandIn.SetFill(AdNetwork.Fyber, true);
                PlayerPrefs.SetInt("ThreeWins", 2);
                // For a premium player the win still counts up to 3, and repairEnd is set to 0
                // first so the ship from the last battle can fight again.
                Battle(game, () => PlayerPrefs.GetInt("ThreeWins") == 3);
                // Two more seconds of frames give a delayed ad the chance to appear before the
                // test asserts that none did.
                game.Host.RunUntil(() => false, 2);
                Assert.Empty(AdsStandIn.Shown);
            }
            finally
            {
                game.Dispose();
            }
        }

        [Fact]
        public void OfferWallButtonShowsFromItsLevelAndOpensFybersWallForTheSession()
        {
            var game = Start(4);
            try
            {
                // At level 4 the offer wall button is not there; the restart to level 5 makes it
                // appear.
                Assert.Null(TestGame.Find("Buttons/OfferWallButton"));

                game = Restart(game, p => p["level"] = 5);
                AdsStandIn.SetFill(AdNetwork.Fyber, true);
                var log = Capture();
                game.Run("click Buttons/OfferWallButton");
                World.Run(1);
                Assert.Equal(new[] { "Fyber OFFER_WALL" }, AdsStandIn.Shown);
                Assert.Contains("[Fyber] request OFFER_WALL pub0=" + Data.PlayerData.Instance.SessionId, log);
                Assert.Null(TestGame.Find("OkPopupPrefab(Clone)"));
            }
            finally
            {
                game.Dispose();
            }
        }

        [Fact]
        public void PromoPlacementsShowForMissingCurrencyAndLeavingTheBlackMarketUpToTheirCounts()
        {
            using (var game = Start(6, p => { GiveShip(p, Now + 3600); p["hardCurrency"] = 0; }))
            {
                var log = Capture();
                for (var i = 0; i < 2; i++)
                {
                    game.Run("click InstantRepair");
                    // With no hard currency each click opens the popup, but the placement is shown
                    // only the first time, as the later list shows.
                    Assert.NotNull(TestGame.Find("NotEnoughHardPopupPrefab(Clone)"));
                }
                for (var i = 0; i < 4; i++)
                {
                    game.Run("call BlackMarketButton BlackMarketButton.GoToBlackMarket");
                    game.WaitFor(() => TestGame.Find("BlackMarket/QuitButton") != null, 10, "the black market");
                    game.Run("click QuitButton");
                    game.WaitFor(() => TestGame.Find("BlackMarketButton") != null, 10, "the player menu");
                }

                // Substring(16) cuts off the "show placement: " prefix, which is 16 characters
                // long. The black market was left four times, but the placement appears only three
                // times while its stored count reaches 4.
                Assert.Equal(new[] { "firstTimeNotEnoughCelestium", "blackMarketExit", "blackMarketExit", "blackMarketExit" },
                    log.Where(l => l.StartsWith("show placement: ")).Select(l => l.Substring(16)));
                Assert.Equal(4, PlayerPrefs.GetInt("ap.blackMarketExit"));
            }
        }

        [Fact]
        public void BattleEventReachesTheTrackersItsPermissionsAllowWithTheStandardFields()
        {
            // With 5200 credits and 103 celestium the Facebook event is expected to carry 6000 and
            // 110.
            using (var game = Start(6, p => { GiveShip(p); p["softCurrency"] = 5200; p["hardCurrency"] = 103; }, true))
            {
                Battle(game, () => AnalyticsStandIn.Events.Any(e => e.Name == "BattleArena"));

                var events = AnalyticsStandIn.Events.Where(e => e.Name == "BattleArena").ToList();
                // Amplitude gets the event first and Facebook second; no other tracker gets it.
                Assert.Equal(new[] { "Amplitude", "Facebook" }, events.Select(e => e.Sdk));
                var amplitude = events[0].Parameters;
                Assert.Equal(6, amplitude["Level"]);
                Assert.Equal(5200, amplitude["Credits"]);
                Assert.Equal(103, amplitude["Celestium"]);
                Assert.Equal(1, amplitude["Ships"]);
                Assert.Equal("Stone League", amplitude["League"]);
                Assert.Equal(4, amplitude["Techs"]);
                Assert.Equal("default", amplitude["Nickname"]);
                Assert.Equal("Win", amplitude["Result"]);
                // Facebook gets the amounts rounded up.
                Assert.Equal(6000, events[1].Parameters["Credits"]);
                Assert.Equal(110, events[1].Parameters["Celestium"]);
                // The game start went to AppsFlyer alone.
                Assert.Equal(new[] { "AppsFlyer game_start" }, AnalyticsStandIn.Events.Where(e => e.Name == "game_start").Select(e => e.Sdk + " " + e.Name));
            }
        }

        [Fact]
        public void PauseSchedulesTheRemindersInsideTheDayWindowAndResumeCancelsThem()
        {
            using (var game = Start(6, GiveShip, true))
            {
                // After a battle the ship repairs: its timer reaches the ship-ready reminder.
                Battle(game, () => TestGame.Find("BattleResultPopup/OkButton/Text")?.GetComponent<UnityEngine.UI.Text>().text.Length > 0);
                game.Run("click BattleResultPopup/OkButton");
                game.WaitFor(() => TestGame.Find("RepairTimer/Container") != null, 20, "the repair timer");

                game.Run("pause");
                var scheduled = LocalNotificationsStandIn.Scheduled.ToList();
                // Id 200 is the ship-ready reminder; the other ids are only checked to be present.
                Assert.Equal(new[] { 200, 300, 301, 302, 500, 700 }, scheduled.Select(n => n.Id).OrderBy(i => i));
                Assert.Contains("default, your ship is repaired", scheduled.Single(n => n.Id == 200).Message);
                Assert.All(scheduled, n =>
                {
                    // Each reminder must fall between 10:00 and 22:00, with 5 s of slack for the
                    // clock moving between the scheduling and this check.
                    var at = DateTime.Now.AddSeconds(n.DelaySeconds).TimeOfDay;
                    Assert.InRange(at, TimeSpan.FromHours(10) - TimeSpan.FromSeconds(5), TimeSpan.FromHours(22) + TimeSpan.FromSeconds(5));
                });

                game.Run("resume");
                // Resuming cancels every reminder that pause scheduled.
                Assert.Empty(LocalNotificationsStandIn.Scheduled);
            }
        }

        [Fact]
        public void SocialSignInFromTheOptionsFailsCleanlyWithoutAnAccountAndConnectsWhenAllowed()
        {
            using (var game = Start(3))
            {
                game.Run("click OptionsButton");
                game.Run("click SocialNetworkButton");
                game.Run("click FacebookButton");
                // No login is allowed at this point, so the Facebook attempt below must fail.
                Assert.Contains("Log in to keep your progress safe", game.Tree("YesNoPopupPrefab(Clone)"));
                game.Run("call YesNoPopupPrefab(Clone) YesNoPopup.OnYesButton");
                World.Run(1);

                var popups = game.Tree("PopupManager/Canvas");
                // Exactly one "Login failed" line means one failure popup, and no select popup or
                // load popup is left open behind it.
                Assert.Single(popups.Split('\n').Where(l => l.Contains("\"Login failed\"")));
                Assert.DoesNotContain("SocialNetworkSelectPopup", popups);
                Assert.DoesNotContain("LoadPopup", popups);
                game.Run("call OkPopupPrefab(Clone) GenericPopup.OnButton");

                // The buttons are free again: the VK one asks again, and this time the login goes through.
                VkStandIn.AllowLogin("vk-1");
                game.Run("click SocialNetworkButton");
                game.Run("click VkButton");
                game.Run("call YesNoPopupPrefab(Clone) YesNoPopup.OnYesButton");
                game.WaitFor(() => TestGame.Find("SocialNetworkLabel")?.GetComponent<UnityEngine.UI.Text>().text == "Connected", 20, "the VK login");
                Assert.Contains("SocialNetworkImage  Image LoginVkState", game.Tree("OptionsTab"));
                // The test expects the event named FacebookConnect with Place Options to be
                // recorded after the VK login.
                Assert.Contains(AnalyticsStandIn.Events, e => e.Sdk == "Amplitude" && e.Name == "FacebookConnect" && (string) e.Parameters["Place"] == "Options");
            }
        }

        [Fact]
        public void LinksOpenTheirUrlsAndTheRatePromptFollowsItsLevels()
        {
            using (var game = Start(3))
            {
                // Only the URLs opened after this count are compared, so opens during boot do not
                // count.
                var opened = Application.OpenedUrls.Count;
                game.Run("click OptionsButton");
                game.Run("click FacebookGroupButton");
                game.Run("click SiteButton");
                Assert.Equal(new[] { "https://www.facebook.com/ExampleGamePage/", "https://www.example.com/" }, Application.OpenedUrls.Skip(opened));

                var rate = RateGameService.Instance;
                var player = Data.PlayerData.Instance;
                var asked = new List<int>();
                for (var level = 3; level <= 17; level++)
                {
                    player.PlayerLevel = level;
                    if (rate.IsRateGameNeeded()) asked.Add(level);
                }
                // Stepping the level from 3 to 17 shows that the prompt is due only at levels 4,
                // 7, 12 and 17.
                Assert.Equal(new[] { 4, 7, 12, 17 }, asked);

                player.PlayerLevel = 12;
                rate.SetRateGameIsSetAside();
                // Setting the prompt aside at 12 hides it at that level, but the next prompt
                // level, 17, asks again.
                Assert.False(rate.IsRateGameNeeded());
                player.PlayerLevel = 17;
                Assert.True(rate.IsRateGameNeeded());
                rate.SetRateGameIsNoNeedAnymore();
                // After "no need anymore" the prompt never comes back, not even at a prompt level.
                Assert.False(rate.IsRateGameNeeded());

                rate.OpenRateUrl();
                Assert.Equal("market://details?id=com.example.game", Application.OpenedUrls.Last());
            }
        }

        // ---------------- rules ----------------

        [Fact]
        public void RewardedVideoPrefersFyberFallsBackToTheReadyNetworkAndInterstitialsRotate()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                var ads = AdvertisingManager.Instance;

                // Fyber is preferred even when Chartboost answers as fast.
                AdsStandIn.SetFill(AdNetwork.Fyber, true);
                AdsStandIn.SetFill(AdNetwork.Chartboost, true);
                Assert.True(Show(game, ads.ShowRewardedVideo));
                // Once Fyber has no ad, the Chartboost one that is ready plays.
                AdsStandIn.SetFill(AdNetwork.Fyber, false);
                Assert.True(Show(game, ads.ShowRewardedVideo));
                // Only Unity Ads: it plays once the others have failed.
                AdsStandIn.SetFill(AdNetwork.Chartboost, false);
                AdsStandIn.SetFill(AdNetwork.UnityAds, true);
                Assert.True(Show(game, ads.ShowRewardedVideo));
                // Each step turns off the network that played last, so the three ads come from
                // three different networks.
                Assert.Equal(new[] { "Fyber REWARDED_V", "Chartboost RewardedVideo", "UnityAds video" }, AdsStandIn.Shown);

                // Each interstitial prefers the next network in turn.
                AdsStandIn.SetFill(AdNetwork.Fyber, true);
                AdsStandIn.SetFill(AdNetwork.Chartboost, true);
                for (var i = 0; i < 4; i++)
                    Assert.True(Show(game, ads.ShowInterstitial));
                // Skip(3) leaves out the three rewarded videos; the fourth interstitial wraps back
                // to Fyber.
                Assert.Equal(new[] { "Fyber INTERSTITIAL", "Chartboost Interstitial", "UnityAds video", "Fyber INTERSTITIAL" }, AdsStandIn.Shown.Skip(3));
                Assert.Null(TestGame.Find("OkPopupPrefab(Clone)"));
            }
        }

        [Fact]
        public void RewardedVideoPlaysTheReadyNetworkWhenFyberFailedToInitialise()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                var holder = new GameObject("Ads");
                // The manager is built by hand with only Chartboost in its list, as if Fyber had
                // not initialised; its delayer has to be set before the request.
                var rewarded = new RewardedAssistantAdManager(new List<IAdManager> { holder.AddComponent<ChartboostAdManager>() });
                rewarded.SetDelayer(holder.AddComponent<Delayer>());
                AdsStandIn.SetFill(AdNetwork.Chartboost, true);
                // A plain request still prefers Fyber, which is not there.
                Assert.True(Show(game, r => rewarded.Request(() => r(true), () => r(false))));
                Assert.Equal(new[] { "Chartboost RewardedVideo" }, AdsStandIn.Shown);
            }
        }

        [Fact]
        public void InterstitialAfterOneThatTimedOutWaitsForItsOwnRequest()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                var ads = AdvertisingManager.Instance;
                // At the battle's x5 speed the interstitial times out while Unity Ads is still loading.
                Time.timeScale = 5;
                // Unity Ads has no fill yet, so this first request runs into its timeout, which
                // the x5 time scale brings within Show's 5 s wait.
                Assert.False(Show(game, ads.ShowInterstitial));
                Time.timeScale = 1;
                bool? result = null;
                ads.ShowInterstitial(r => result = r);
                // 13 s of frames pass with no fill and the result stays null, so the second
                // request is still waiting instead of failing like the first.
                game.Host.RunUntil(() => result != null, 13);
                AdsStandIn.SetFill(AdNetwork.UnityAds, true);
                game.WaitFor(() => result != null, 2, "the interstitial");
                Assert.True(result);
                // The timed-out first request never showed anything, so only the second one is
                // recorded.
                Assert.Equal(new[] { "UnityAds video" }, AdsStandIn.Shown);
            }
        }

        [Fact]
        public void FiveDefeatsPromoCountsOnlyUnmoddedLossesInARowAndOnlyThreeTimes()
        {
            using (var game = Start(6, GiveShip))
            {
                var log = Capture();
                // Five practice battles lost (the scout is outgunned) reach the placement through the monitor.
                for (var i = 0; i < 5; i++)
                {
                    game.Run("click PracticeButton");
                    game.WaitFor(() => Scene == "BattleScene", 10, "the practice battle");
                    game.WaitFor(() => Scene == "PlayerMenu" && UI.Doors.Instance.IsOpen, 60, "the defeat");
                }
                World.Run(1);
                // Five losses in a row show the placement once.
                Assert.Single(log, "show placement: fiveDefeats");

                var service = Zenject.ProjectContext.Instance.Container.Resolve<PlacementService>();
                Action<int> lose = n => { for (var i = 0; i < n; i++) service.ShowFiveDefeats(false); };
                lose(4);
                // Passing true breaks the streak, so the four losses before it and the four after
                // it make no five in a row.
                service.ShowFiveDefeats(true);
                lose(4);
                Assert.Single(log, "show placement: fiveDefeats");

                // Together with the four before, 20 losses in a row would reach five four times,
                // but the placement stops at three shows in all.
                lose(16);
                Assert.Equal(3, log.Count(l => l == "show placement: fiveDefeats"));

                Shipyard.Instance.GetTopShip().mods = 1;
                // The stored show count is cleared, yet five losses with a modded ship show
                // nothing more.
                PlayerPrefs.DeleteKey("ap.fiveDefeats");
                lose(5);
                Assert.Equal(3, log.Count(l => l == "show placement: fiveDefeats"));
            }
        }

        [Fact]
        public void MoveToMorningIfNeedKeepsDaytimeAndMovesNightToTenOClock()
        {
            // From 20:00 a delay of 7200 s ends at 22:00, still inside the day, so it is kept. A
            // delay of 10800 s would end at 23:00, so it moves to 10:00 the next day, 14 hours or
            // 50400 s ahead. From 05:00 a delay of 3600 s would end at 06:00, so it moves to
            // 10:00, 5 hours or 18000 s ahead.
            var evening = new DateTime(2024, 5, 1, 20, 0, 0);
            Assert.Equal(7200, PushNotificationBase.MoveToMorningIfNeed(7200, evening));
            Assert.Equal(50400, PushNotificationBase.MoveToMorningIfNeed(10800, evening));
            Assert.Equal(18000, PushNotificationBase.MoveToMorningIfNeed(3600, new DateTime(2024, 5, 1, 5, 0, 0)));
        }

        // ---------------- helpers ----------------

        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        /// <summary>
        /// The name of the active scene, which tells whether a battle is running (BattleScene) or
        /// the player is back in PlayerMenu.
        /// </summary>
        private static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        /// <summary>
        /// The text of the reroll counter, read as, for example, "Free: 5/5".
        /// </summary>
        private static string Counter() => TestGame.Find("RerollForAdButton/CounterText").GetComponent<UnityEngine.UI.Text>().text;

        /// <summary>
        /// Restarts on the stored profile after change has edited it, then boots again; the caller
        /// must use the returned game from then on.
        /// </summary>
        private static TestGame Restart(TestGame game, Action<JObject> change)
        {
            game = game.RestartWithProfile(change);
            game.Boot();
            return game;
        }

        /// <summary>
        /// A player past the tutorial at <paramref name="level"/>: a new player is made, its stored profile gets the level
        /// (3 and up skips the tutorial) and <paramref name="change"/>, and the game starts again on it.
        /// </summary>
        private static TestGame Start(int level, Action<JObject> change = null, bool weakOpponent = false)
        {
            // The first boot makes the new player whose stored profile the restart edits.
            var game = TestGame.Start();
            game.Boot();
            if (weakOpponent)
                AddWeakOpponent(game.Folder);
            return Restart(game, p =>
            {
                p["level"] = level;
                change?.Invoke(p);
            });
        }

        /// <summary>The scout in the first slot, repairing until <paramref name="repairEnd"/> (server seconds).</summary>
        private static void GiveShip(JObject profile) => GiveShip(profile, 0);

        /// <summary>
        /// The slot keeps its ship data as a JSON string inside the profile, so it is parsed, gets
        /// the scout as its main ship and is written back as compact text. A repairEnd of 0 leaves
        /// the ship ready, while Now plus 3600 keeps it repairing for an hour.
        /// </summary>
        private static void GiveShip(JObject profile, long repairEnd)
        {
            var slot = profile["slots"][0];
            var data = JObject.Parse((string) slot["data"]);
            data["main"] = Scout;
            slot["data"] = data.ToString(Formatting.None);
            slot["repairEnd"] = repairEnd;
        }

        /// <summary>Another player whose battle-ready ship has no gun, so a battle against it is won at once.</summary>
        private static void AddWeakOpponent(string folder)
        {
            var main = "{\"blueprint\":\"Scout\",\"modules\":[{\"id\":\"Engine1x1\",\"x\":1,\"y\":0},{\"id\":\"Reactor1x1\",\"x\":1,\"y\":1}]}";
            var opponent = new JObject
            {
                ["playerId"] = "weak",
                ["nickname"] = "Drifter",
                ["level"] = 1,
                ["rating"] = 0,
                ["slots"] = new JArray(new JObject
                {
                    ["data"] = new JObject { ["main"] = main, ["support"] = "", ["mods"] = 0, ["playerName"] = "Drifter" }.ToString(Formatting.None),
                    ["battleReady"] = true
                })
            };
            // The file goes to server/players in the game's folder, named after the player id.
            File.WriteAllText(Path.Combine(folder, "server", "players", "weak.json"), opponent.ToString());
        }

        /// <summary>A battle from the yard: the opponent screen, the fight, then frames until <paramref name="until"/>.</summary>
        private static void Battle(TestGame game, Func<bool> until)
        {
            game.Run("click BattleButton");
            // The reroll counter having text shows that the opponent screen has loaded before
            // Fight is clicked.
            game.WaitFor(() => TestGame.Find("RerollForAdButton/CounterText") != null && Counter() != "", 10, "the opponent");
            game.Run("click FightButton");
            // Up to 60 s of game time for the fight and whatever until waits for after it.
            game.WaitFor(until, 60, "the battle's end");
        }

        /// <summary>
        /// Turns an ad call that reports through a callback into a bool, waiting up to 5 s of game
        /// time for the callback.
        /// </summary>
        private static bool Show(TestGame game, Action<Action<bool>> show)
        {
            bool? result = null;
            show(r => result = r);
            game.WaitFor(() => result != null, 5, "the ad's result");
            return result.Value;
        }

        /// <summary>The log lines from now on.</summary>
        private static IEnumerable<string> Capture()
        {
            // Skip is deferred, so enumerating the result later yields the lines logged after this
            // call, not the ones logged before it.
            var from = Debug.History.Count;
            return Debug.History.Skip(from);
        }
    }
}

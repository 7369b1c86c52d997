/*
 * Runs end-to-end scenarios for the store, special offers, free gifts and the free bundle, ship
 * trials, ships owed by bought bundles, and purchased chests. Start sets up each player at a
 * chosen level: it boots, ends the first-time flow, then restarts on the stored profile with that
 * level and any edits. Restart repeats the profile step mid-test to act as a later session.
 * Actions go through TestGame's text commands (click, key, call, wait), and checks read the UI
 * tree, PlayerData and services from the project container. A purchase only succeeds after
 * StoreStandIn.PayNextPurchase for that product, so tests show the unpaid path first.
 */
using System;
using System.IO;
using System.Linq;
using Data.ShipTrial;
using EngineStub;
using Newtonsoft.Json.Linq;
using SdkStub;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Issue 8 (store, special offers, free gifts, ship trials) and the chests of issue 7.</summary>
    public class OffersTests
    {
        /// <summary>
        /// The shared player data, read after each action to compare currencies, unlocks and offer
        /// states.
        /// </summary>
        private static Data.PlayerData Player => Data.PlayerData.Instance;

        // ---------------- issue 8, job 1: the shop ----------------

        [Fact]
        public void ShopListsTheBundlesWithPricesAndAnUnpaidPurchaseClosesTheLoaderWithoutCurrency()
        {
            using (var game = Start(3))
            {
                game.Run("call PlayerMenu PlayerMenu.GoToShopFromDaily");
                var shop = game.Tree("ShopPopup(Clone)");
                Assert.Contains("bundle.hard.medium  Button (interactable)\n    Price  Text \"$4.99\"\n    HardAmount  Text \"300\"", shop);
                Assert.Contains("bundle.ship.corvette  Button (interactable)\n    Price  Text \"$2.99\"", shop);
                var hard = Player.HardCurrency;

                // Click returns true when the tap was handled; the loader must be present at once,
                // before any frame passes.
                Assert.True(Ui.Click(TestGame.Find("ShopPopup(Clone)/bundle.hard.medium")));
                Assert.NotNull(TestGame.Find("LoadPopupPrefab(Clone)"));
                // One frame is enough for the unpaid purchase to fail: the loader closes, hard
                // currency is unchanged and no Gain popup appears.
                World.Step();

                Assert.Null(TestGame.Find("LoadPopupPrefab(Clone)"));
                Assert.Equal(hard, Player.HardCurrency);
                Assert.DoesNotContain("Gain", game.Tree("PopupManager"));
                game.Run("key Escape");
                Assert.Null(TestGame.Find("ShopPopup(Clone)"));
            }
        }

        // ---------------- job 2: special offers ----------------

        [Fact]
        public void OfferButtonOpensTheListThenTheOfferWithRewardTimeAndPriceAndAnUnpaidPurchaseKeepsIt()
        {
            using (var game = Start(3))
            {
                // A new offer opens by itself once; two offers open the list.
                var list = game.Tree("SpecialOfferListPopupPrefab(Clone)");
                Assert.Contains("Description  Text \"Starter pack\"", list);
                Assert.Contains("Description  Text \"Credits pack\"", list);
                // Escape closes the list that opened on its own, so the button path can be tested
                // next.
                game.Run("key Escape");
                game.Run("click Buttons/SpecialOfferButton");
                game.Run("click SpecialOfferListPopupPrefab(Clone)/Content/PanelPrefab(Clone)");

                Assert.Null(TestGame.Find("SpecialOfferListPopupPrefab(Clone)"));
                var offer = game.Tree("SpecialOfferPopup(Clone)");
                Assert.Contains("Description  Text \"Starter pack\"", offer);
                // The offer runs for 48 hours, so a fresh one shows 47:5x:xx once its first
                // seconds have gone.
                Assert.Matches("TimeLeft  Text \"47:5\\d:\\d\\d\"", offer);
                Assert.Matches("HardBonusPrefab\\(Clone\\)\n\\s+Amount  Text \"\\+100\"", offer);
                Assert.Contains("chestBonusPanel(Clone)", offer);
                // The old price is twice the actual one (3.98 against 1.99), which matches the
                // -50% sale value.
                Assert.Contains("OldPrice  Text \"3.98 USD\"", offer);
                Assert.Contains("ActualPrice  Text \"1.99 USD\"", offer);
                Assert.Contains("SaleValue  Text \"-50%\"", offer);
                var hard = Player.HardCurrency;

                // The handler is called directly. No purchase was paid, so after the wait
                // currency, both offers and the offer button are all unchanged.
                game.Run("call SpecialOfferPopup(Clone) SpecialOfferPopup.OnYesButton");
                game.Run("wait 1");

                Assert.Equal(hard, Player.HardCurrency);
                Assert.Null(TestGame.Find("LoadPopupPrefab(Clone)"));
                Assert.Equal(2, Offers.GetAvailableSpecialOffers().Count);
                Assert.NotNull(TestGame.Find("Buttons/SpecialOfferButton"));
            }
        }

        [Fact]
        public void AnOfferWhoseTimeRunsOutClosesItsPopupAndItsButton()
        {
            // Level 2: only the starter pack fits; the server started it two days less a minute and a half ago.
            using (var game = Start(2, p => p["starterPacks"] = new JObject { ["offer.starter"] = new JObject { ["timeOfStart"] = Now - 172800 + 90 } }))
            {
                Assert.Matches("TimeLeft  Text \"1:\\d\\d\"", game.Tree("SpecialOfferPopup(Clone)"));
                Assert.NotNull(TestGame.Find("Buttons/SpecialOfferButton"));

                // The wait limit of 100 is above the roughly 90 seconds left; after it ends, the
                // offer counts as unavailable and its button goes.
                game.WaitFor(() => TestGame.Find("SpecialOfferPopup(Clone)") == null, 100, "the offer to end");

                Assert.Null(TestGame.Find("Buttons/SpecialOfferButton"));
                Assert.False(Offers.IsSpecialOfferAvailable("offer.starter"));
            }
        }

        // ---------------- job 6: starter packs, the older screen of the same offers ----------------

        [Fact]
        public void StarterPackPopupBuysOnlyWhenPaidThenGivesTheShipAndCurrencyAndTheOlderButtonKeepsToShipPacks()
        {
            using (var game = Start(3))
            {
                // Escape closes the offer list that opens at start, so the StarterPackButton can
                // be reached.
                game.Run("key Escape");
                game.Run("click Buttons/StarterPackButton");
                var pack = game.Tree("StarterPackPopupPrefab(Clone)");
                Assert.Contains("ShipReward  Text \"Cruiser (level 7)\"", pack);
                Assert.Contains("HardCurrencyReward  Text \"100\"", pack);
                Assert.Contains("ChestRewardOptions  Text \"A chest with rewards for 7 days\"", pack);
                Assert.Contains("Question  Text \"1.99 USD\"", pack);
                var hard = Player.HardCurrency;

                // The first attempt is unpaid: currency is unchanged and the offer stays
                // available.
                game.Run("call StarterPackPopupPrefab(Clone) StarterPackPopup.OnYesButton");
                game.Run("wait 1");
                Assert.Equal(hard, Player.HardCurrency);
                Assert.True(Offers.IsSpecialOfferAvailable("offer.starter"));

                // Only the next purchase of offer.starter is paid, so the repeat below succeeds.
                StoreStandIn.PayNextPurchase("offer.starter");
                game.Run("click Buttons/StarterPackButton");
                game.Run("call StarterPackPopupPrefab(Clone) StarterPackPopup.OnYesButton");
                // The pack grants 100 hard currency, the amount the popup showed, and its Cruiser
                // then reaches the yard.
                game.WaitFor(() => Player.HardCurrency == hard + 100, 10, "the pack's currency");

                WaitForTree(game, "YardUI", "ShipName  Text \"Cruiser\"");
                Assert.False(Offers.IsSpecialOfferAvailable("offer.starter"));
                // The credits pack has no ship: the newer button shows it, the older one doesn't.
                Assert.NotNull(TestGame.Find("Buttons/SpecialOfferButton"));
                Assert.Null(TestGame.Find("Buttons/StarterPackButton"));
                // The bought pack is kept in the player's starter pack data with the Purchased
                // state.
                Assert.Contains(Player.StarterPacks.GetReadOnlyData(), d => d.BundleId == "offer.starter" && d.State == Data.SpecialOffer.StarterPackState.Purchased);
            }
        }

        // ---------------- job 3: free offers and the free bundle ----------------

        [Fact]
        public void GiftIsTakenThroughTheServerAndTheFreeBundleGrantsItsCurrenciesThenLocksWithItsTimer()
        {
            using (var game = Start(3))
            {
                game.Run("key Escape");
                // Level 3 meets this gift's required level of 3, so its take button is
                // interactable.
                game.Run("click Buttons/FreeOfferButton");
                var gift = game.Tree("FreeOfferPopupPrefab(Clone)");
                Assert.Contains("TakeButton  Button (interactable)", gift);
                Assert.Contains("NameText  Text \"Shield1x1\"", gift);
                Assert.Contains("RewardOptions  Text \"A chest with rewards for 3 days\"", gift);

                // The gift is granted asynchronously, so the test waits for the module unlock
                // instead of checking at once.
                game.Run("call FreeOfferPopupPrefab(Clone) FreeOfferPopup.OnYesButton");
                game.WaitFor(() => Player.TechUnlocks.Contains("Shield1x1"), 10, "the gift's module");
                game.Run("wait 1");
                // Once taken, the gift's button gives way to a chest button for the gift's reward
                // chest.
                Assert.Null(TestGame.Find("Buttons/FreeOfferButton"));
                Assert.Contains("FreeOfferChestButton  Button (interactable)", game.Tree("Buttons"));

                var soft = Player.SoftCurrency;
                var hard = Player.HardCurrency;
                game.Run("click Buttons/FreeBundleButton");
                game.Run("wait 1");

                // The free bundle adds 500 soft and 5 hard currency and shows the daily reward
                // popup.
                Assert.Equal(soft + 500, Player.SoftCurrency);
                Assert.Equal(hard + 5, Player.HardCurrency);
                Assert.NotNull(TestGame.Find("DailyRewardPopup(Clone)"));
                var bundle = game.Tree("Buttons/FreeBundleButton");
                Assert.Contains("FreeBundleButton  Button (not interactable)", bundle);
                // Four-hour cooldown: 4:00:00 right after taking, or 3:59:5x once a few seconds
                // have passed.
                Assert.Matches("Timer  Text \"(4:00:00|3:59:5\\d)\"", bundle);
                // The locked button no longer takes taps, so the click reports that nothing
                // handled it.
                Assert.Equal("nothing handled the tap on Buttons/FreeBundleButton", game.Run("click Buttons/FreeBundleButton"));
            }
        }

        [Fact]
        public void GiftBelowItsLevelIsShownLockedAndNotGiven()
        {
            // Level 2 is one below the gift's required level 3, so the gift is shown locked.
            using (var game = Start(2))
            {
                game.Run("key Escape");
                game.Run("click Buttons/FreeOfferButton");
                var gift = game.Tree("FreeOfferPopupPrefab(Clone)");
                Assert.Contains("TakeButton  Button (not interactable)", gift);
                Assert.Contains("LockedGraphic", gift);
                Assert.Contains("LevelRequirement  Text \" 3\"", gift);
                // The premium gift (from level 2) is not for a player who never paid.
                var premium = Settings.Instance.FreeOffers.GetFreeOffer("gift.premium");
                Assert.False(Resolve<FreeOffers.FreeOffersService>().IsFreeOfferAvailable(premium));

                // Calling the handler directly gets past the disabled button; the test expects it
                // still to give nothing.
                game.Run("call FreeOfferPopupPrefab(Clone) FreeOfferPopup.OnYesButton");
                game.Run("wait 1");

                Assert.DoesNotContain("Shield1x1", Player.TechUnlocks);
                Assert.DoesNotContain(Player.FreeOffers.FreeOffers, o => o.Taken);
                // No ship is given either: the first yard slot remains empty.
                Assert.Equal("Empty slot", ShipName(game));
            }
        }

        [Fact]
        public void FreeBundleStaysLockedUntilItsCooldownEnds()
        {
            // Taken four hours less a minute ago.
            using (var game = Start(3, p => p["timeOfLastGainedFreeBundle"] = Now - 14400 + 60))
            {
                game.Run("key Escape");
                Assert.Contains("FreeBundleButton  Button (not interactable)", game.Tree("Buttons/FreeBundleButton"));
                var soft = Player.SoftCurrency;
                game.WaitFor(() => TestGame.Find("Buttons/FreeBundleButton").GetComponent<UnityEngine.UI.Button>().interactable, 70, "the cooldown to end");
                game.Run("click Buttons/FreeBundleButton");
                game.Run("wait 1");

                Assert.Equal(soft + 500, Player.SoftCurrency);
            }
        }

        // ---------------- job 4: ship trials ----------------

        [Fact]
        public void TrialShipIsTriedAtItsLevelThenGivenBackByHandAndOfferedForSale()
        {
            // Level 4 is the trial ship's required level, so it can be tried and its 48-hour try
            // offer is counting down.
            using (var game = Start(4))
            {
                game.Run("key Escape");
                Assert.Matches("TimeLeft  Text \"47:5\\d:\\d\\d\"", game.Tree("Buttons/TryShipButton"));
                game.Run("click Buttons/TryShipButton");
                var popup = game.Tree("TryShipPopup(Clone)");
                Assert.Contains("ShipName  Text \"Frigate (level 4)\"", popup);
                Assert.Contains("Cost  Text \"$4.99\"", popup);

                // Trying puts the ship into slot 0 marked as a trial, and the try button goes
                // away.
                game.Run("click TryShipPopup(Clone)/TryButton");
                WaitForTree(game, "YardUI", "ShipName  Text \"Frigate\"");
                Assert.True(Shipyard.Instance.GetSlotData(0).IsTrial);
                Assert.Null(TestGame.Find("Buttons/TryShipButton"));

                // Cancelling asks for confirmation. A yes empties the slot, and a buy button with
                // a 24-hour timer replaces the trial buttons.
                game.Run("click Buttons/CancelTrialButton");
                game.Run("call YesNoPopupPrefab(Clone) YesNoPopup.OnYesButton");
                WaitForTree(game, "YardUI", "ShipName  Text \"Empty slot\"");

                Assert.Null(TestGame.Find("Buttons/CancelTrialButton"));
                Assert.Null(TestGame.Find("Buttons/TryShipButton"));
                Assert.Matches("BuyTrialShipButton  Button \\(interactable\\)\n\\s+TimeLeft  Text \"(24:00:00|23:59:\\d\\d)\"", game.Tree("YardUI"));
            }
        }

        [Fact]
        public void WornOutTrialAsksToBuyAndStaysWhenUnpaidOrIsGivenBack()
        {
            // Not a using block: Restart replaces game, and finally disposes whichever instance is
            // current.
            var game = Start(4);
            try
            {
                // Starts the trial through ServerManager directly rather than through the popup.
                ServerManager.Instance.TryShip("trial.frigate", 0);
                game.WaitFor(() => Shipyard.Instance.GetSlotData(0)?.IsTrial == true, 10, "the trial ship");
                // The restarted profile has slot 0's durability at 0, and on boot the test expects
                // a "Trial is over" question.
                game = Restart(game, p => p["slots"][0]["durability"] = 0);

                Assert.Contains("TitleText  Text \"Trial is over\"", game.Tree("YesNoPopupPrefab(Clone)"));
                game.Run("call YesNoPopupPrefab(Clone) YesNoPopup.OnYesButton");
                Assert.Contains("Cost  Text \"$4.99\"", game.Tree("BuyTrialShipPopupPrefab(Clone)"));
                game.Run("click BuyTrialShipPopupPrefab(Clone)/BuyButton");

                // Unpaid: the menu loads again, the ship is still on trial and the question comes back.
                game.WaitFor(() => TestGame.Find("YesNoPopupPrefab(Clone)") != null, 10, "the question again");
                Assert.True(Shipyard.Instance.GetSlotData(0).IsTrial);
                Assert.Equal("Frigate", ShipName(game));

                // Answering no gives the ship back: the slot empties and the question is gone.
                game.Run("call YesNoPopupPrefab(Clone) YesNoPopup.OnNoButton");
                WaitForTree(game, "YardUI", "ShipName  Text \"Empty slot\"");
                Assert.Null(TestGame.Find("YesNoPopupPrefab(Clone)"));
            }
            finally
            {
                game.Dispose();
            }
        }

        [Fact]
        public void TrialShipIsObtainedOnlyAfterAPaidPurchase()
        {
            using (var game = Start(4))
            {
                game.Run("key Escape");
                game.Run("click Buttons/TryShipButton");
                // This first buy is unpaid; after three seconds the slot is still empty.
                game.Run("click TryShipPopup(Clone)/BuyPart/BuyButton");
                game.Run("wait 3");
                Assert.Equal("Empty slot", ShipName(game));

                StoreStandIn.PayNextPurchase("trial.frigate");
                game.Run("click Buttons/TryShipButton");
                game.Run("click TryShipPopup(Clone)/BuyPart/BuyButton");
                WaitForTree(game, "YardUI", "ShipName  Text \"Frigate\"");

                // A bought trial ship is no longer marked as a trial, and the player's single
                // trial entry is Obtained.
                Assert.False(Shipyard.Instance.GetSlotData(0).IsTrial);
                Assert.Equal(ShipTrialState.Obtained, Player.ShipTrials.Single().State);
                Assert.Null(TestGame.Find("Buttons/TryShipButton"));
            }
        }

        [Fact]
        public void TrialIsPreviewedBelowItsLevelAndItsTryOfferEndsWithItsTime()
        {
            // Held outside a using block because Restart below reassigns it.
            var game = Start(3);
            try
            {
                game.Run("key Escape");
                // A preview: no time limit.
                Assert.NotNull(TestGame.Find("Buttons/TryShipButton"));
                // No TimerObject under the button means the preview has no countdown.
                Assert.Null(TestGame.Find("Buttons/TryShipButton/TimerObject"));
                game.Run("click Buttons/TryShipButton");
                var popup = game.Tree("TryShipPopup(Clone)");
                Assert.Contains("TryButton  Button (not interactable)", popup);
                Assert.Contains("RequiredLevel  Text \"Required level: 4\"", popup);
                Assert.DoesNotContain("BuyButton", popup);
                // The disabled TryButton ignores the tap.
                Assert.Equal("nothing handled the tap on TryShipPopup(Clone)/TryButton", game.Run("click TryShipPopup(Clone)/TryButton"));

                // At its level the try offer runs for two days from the first time it was offered: here a minute is left.
                game = Restart(game, p =>
                {
                    p["level"] = 4;
                    // tryStart is 48 hours (172800 s) back plus 60 seconds, so the countdown is
                    // already in its last minute.
                    p["trials"]["trial.frigate"] = new JObject { ["tryStart"] = Now - 172800 + 60 };
                });
                game.Run("key Escape");
                Assert.Matches("TimeLeft  Text \"0:\\d\\d\"", game.Tree("Buttons/TryShipButton"));

                // After the button goes the trial is Unavailable, and a direct TryShip call
                // afterwards must place no ship.
                game.WaitFor(() => TestGame.Find("Buttons/TryShipButton") == null, 70, "the try offer to end");
                game.Run("wait 1");
                Assert.Equal(ShipTrialState.Unavailable, Player.ShipTrials.Single().State);
                ServerManager.Instance.TryShip("trial.frigate", 0);
                game.Run("wait 1");
                Assert.Equal("Empty slot", ShipName(game));
            }
            finally
            {
                game.Dispose();
            }
        }

        // ---------------- job 5: referred ships ----------------

        [Fact]
        public void BoughtBundlesShipIsOfferedOnceTheLevelIsReached()
        {
            // At level 2 the bundle pays its currencies and module at once, but no take button
            // appears for its ship until the restart at level 3.
            using (var game = Start(2))
            {
                game.Run("key Escape");
                var soft = Player.SoftCurrency;
                var hard = Player.HardCurrency;
                StoreStandIn.PayNextPurchase("bundle.ship.corvette");
                game.Run("call PlayerMenu PlayerMenu.GoToShopFromDaily");
                game.Run("click ShopPopup(Clone)/bundle.ship.corvette");
                game.WaitFor(() => TestGame.Find("PurchasePopup(Clone)") != null, 10, "the purchase");

                Assert.Contains("SoftAmount  Text \"2000\"", game.Tree("PurchasePopup(Clone)"));
                Assert.Equal(soft + 2000, Player.SoftCurrency);
                Assert.Equal(hard + 30, Player.HardCurrency);
                Assert.Contains("Laser1x1", Player.TechUnlocks);
                Assert.Null(TestGame.Find("Buttons/ReferredShipTakeButton"));

                // A restart at level 3 acts as a later session in which the owed ship can be
                // taken.
                using (var again = Restart(game, profile => profile["level"] = 3))
                {
                    again.Run("key Escape");
                    again.Run("click Buttons/ReferredShipTakeButton");
                    Assert.Contains("ShipReward  Text \"Corvette (level 1)\"", again.Tree("ReferredShipPopupPrefab(Clone)"));
                    again.Run("call ReferredShipPopupPrefab(Clone) ReferredShipPopup.OnYesButton");

                    WaitForTree(again, "YardUI", "ShipName  Text \"Corvette\"");
                    Assert.Null(TestGame.Find("Buttons/ReferredShipTakeButton"));
                    // Taking the ship removes its bundle from the list of owed ship bundles.
                    Assert.Empty(Player.Purchases.ReferredShipBundleIds);
                }
            }
        }

        // ---------------- issue 7, job 3: chests ----------------

        [Fact]
        public void PurchasedChestOpensWithItsCurrenciesRepairsAndSkipsThenCountsDownToItsRestoration()
        {
            using (var game = Start(3))
            {
                game.Run("key Escape");
                // Pays for the large hard bundle, which brings the purchased chest opened below.
                StoreStandIn.PayNextPurchase("bundle.hard.large");
                game.Run("call PlayerMenu PlayerMenu.GoToShopFromDaily");
                game.Run("click ShopPopup(Clone)/bundle.hard.large");
                game.Run("wait 1");
                // Two Escapes close the popups left by the purchase so the chest button can be
                // reached.
                game.Run("key Escape");
                game.Run("key Escape");
                var soft = Player.SoftCurrency;
                var hard = Player.HardCurrency;

                game.Run("click Buttons/PurchasedChestButton");
                game.Run("wait 1");

                var opened = game.Tree("Chest2OpenedPopupPrefab(Clone)");
                // "1.000" is the soft amount 1000 as the chest popup formats it; the player gains
                // exactly that.
                Assert.Contains("SoftCount  Text \"1.000\"", opened);
                Assert.Contains("RepairsCount  Text \"3\"", opened);
                Assert.Contains("RerollsCount  Text \"3\"", opened);
                Assert.Equal(soft + 1000, Player.SoftCurrency);
                Assert.Equal(hard + 5, Player.HardCurrency);
                var chest = Player.Purchases.Chests.Single();
                // Three free repairs and three opponent skips stay on the chest record, the same
                // counts the popup showed.
                Assert.Equal(3, chest.FreeRepairsCountLeft);
                Assert.Equal(3, chest.FreeOpponentsAvoidLeft);
                var button = game.Tree("Buttons/PurchasedChestButton");
                Assert.Contains("PurchasedChestButton  Button (not interactable)", button);
                // After opening, the button is locked and counts down from about 24 hours to the
                // chest's restoration.
                Assert.Matches("TimeLeft  Text \"2[34]:\\d\\d:\\d\\d\"", button);
            }
        }

        [Fact]
        public void ChestRestoresAfterItsRestorationTimeAndDisappearsWhenItExpires()
        {
            // A gift's chest, opened a day less a minute ago; it ends two minutes from now.
            var chest = new JObject
            {
                ["bundleId"] = "gift.level3", ["timeOfStart"] = Now - 259200 + 120, ["lastOpenedTime"] = Now - 86400 + 60,
                ["freeRepairsCountLeft"] = 0, ["freeOpponentsAvoidLeft"] = 0,
            };
            // timeOfStart is three days (259200 s) back plus 120 seconds, so the chest ends two
            // minutes on. lastOpenedTime is a day (86400 s) back plus 60 seconds, so it restores
            // in about a minute. Both free counters start at 0.
            using (var game = Start(3, p => p["freeOffers"] = new JObject
            {
                ["freeOffers"] = new JArray(new JObject { ["id"] = "gift.level3", ["taken"] = true }),
                ["chests"] = new JArray(chest),
            }))
            {
                game.Run("key Escape");
                Assert.Matches("FreeOfferChestButton  Button \\(not interactable\\)\n\\s+Animator\n\\s+TimeLeft  Text \"0:\\d\\d\"", game.Tree("Buttons/FreeOfferChestButton"));
                var soft = Player.SoftCurrency;
                // Opening while still locked is expected to give nothing, so soft currency stays
                // the same.
                ServerManager.Instance.OpenChestFromBundle("gift.level3", null);
                game.Run("wait 1");
                game.Run("key Escape");
                Assert.Equal(soft, Player.SoftCurrency);

                game.WaitFor(() => TestGame.Find("Buttons/FreeOfferChestButton").GetComponent<UnityEngine.UI.Button>().interactable, 70, "the restoration");
                game.Run("click Buttons/FreeOfferChestButton");
                game.Run("wait 1");
                // After restoration a tap opens it again: 500 soft currency and two free repairs.
                Assert.Equal(soft + 500, Player.SoftCurrency);
                Assert.Equal(2, Player.FreeOffers.Chests.Single().FreeRepairsCountLeft);
                game.Run("key Escape");

                // The chest ends about a minute after restoring; the limit of 90 covers it, after
                // which no unexpired chests remain.
                game.WaitFor(() => TestGame.Find("Buttons/FreeOfferChestButton") == null, 90, "the chest to expire");
                Assert.Empty(Resolve<FreeOffers.FreeOffersService>().GetNotExpiredChests());
            }
        }

        // ---------------- helpers ----------------

        private static SpecialOffers.SpecialOfferService Offers => Resolve<SpecialOffers.SpecialOfferService>();

        /// <summary>
        /// Resolved from the project container on every call rather than cached.
        /// </summary>
        private static T Resolve<T>() => Zenject.ProjectContext.Instance.Container.Resolve<T>();

        /// <summary>
        /// Reads the yard's ship name text, which shows "Empty slot" when no ship is there.
        /// </summary>
        private static string ShipName(TestGame game) => TestGame.Find("YardUI/ShipName").GetComponent<UnityEngine.UI.Text>().text;

        private static void WaitForTree(TestGame game, string path, string text)
        {
            // The presence check comes first so the tree is only read once the object exists; the
            // expected text also serves as the wait's label.
            game.WaitFor(() => TestGame.Find(path) != null && game.Tree(path).Contains(text), 20, text);
        }

        private static TestGame Restart(TestGame game, Action<JObject> change)
        {
            // RestartWithProfile hands back a new TestGame, and callers must carry on with the
            // returned one.
            game = game.RestartWithProfile(change);
            // The new instance is booted just as the first one was in Start.
            game.Boot();
            return game;
        }

        /// <summary>
        /// A player past the tutorial at <paramref name="level"/>: a new player is made, the tutorial is ended by the
        /// game's own call, the stored profile gets the level (and <paramref name="change"/>), and the game starts
        /// again on that profile.
        /// </summary>
        private static TestGame Start(int level, Action<JObject> change = null)
        {
            var game = TestGame.Start();
            game.Boot();
            // The first-time flow is ended by the game's own state call. A frame is stepped so the
            // change takes effect before the restart reads the stored profile.
            FirstTimeFlow.Instance.SetState(FirstTimeFlow.FlowState.AllDone);
            World.Step();
            return Restart(game, profile =>
            {
                profile["level"] = level;
                // change runs after the level is written, so it can override the level or any
                // other field.
                change?.Invoke(profile);
            });
        }

        /// <summary>The server stand-in's clock at its start: seconds since 1970.</summary>
        private static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }
}


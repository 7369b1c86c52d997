/*
 * Drives the whole game through the TestGame harness and checks boot, login, popups and tutorial
 * dialogs end to end. Each test starts a game inside a using block so it is disposed at the end,
 * boots it, issues text commands ("click", "wait", "key", "call") and then asserts on global
 * singletons and on the string returned by Tree for a named object. GameServer.GameServerStandIn
 * stands in for the server, so tests can add a login conflict or stop and restart it at chosen
 * moments. Time matters throughout: many checks come only after a "wait" or WaitFor, because
 * popups and dialog text appear over time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Operations;
using UI.Popup;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        /// <summary>
        /// A fresh profile lands in the first tutorial state, Buy1, with the tutorial popup open;
        /// its greeting text is checked only after two seconds have passed.
        /// </summary>
        [Fact]
        public void NewPlayerBootsToThePlayerMenuWithTheFirstTutorialDialog()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();

                Assert.Equal(FirstTimeFlow.FlowState.Buy1, FirstTimeFlow.Instance.GetCurrentState());
                Assert.Contains("TutorialPopup(Clone)", game.Tree("PopupManager"));
                game.Run("wait 2");
                Assert.Contains("Text \"Welcome to the shipyard, commander! Our fleet has no ships yet.\"", game.Tree("TutorialPopup(Clone)"));
            }
        }

        /// <summary>
        /// Buying a corvette moves the tutorial to Build1, and a restart must reload that state,
        /// the ship and the edited profile.
        /// </summary>
        [Fact]
        public void RestartBringsBackTheProfileTheShipsAndTheTutorialState()
        {
            using (var first = TestGame.Start())
            {
                first.Boot();
                first.Run("click YardUI/BottomNav/BuyShipButton");
                first.Run("click BuyUI/Categories/Corvette");
                first.Run("click BuyUI/BuyNewShipUI/Buy");
                first.WaitFor(() => FirstTimeFlow.Instance.GetCurrentState() == FirstTimeFlow.FlowState.Build1, 10, "Build1");
                first.Run("wait 1");

                // The profile edit adds 250 to the saved softCurrency, so the later check of 5250
                // means the restart read the edited value, which was 5000 before the edit.
                using (var game = first.RestartWithProfile(p => p["softCurrency"] = (int) p["softCurrency"] + 250))
                {
                    game.Boot();

                    Assert.Equal(FirstTimeFlow.FlowState.Build1, FirstTimeFlow.Instance.GetCurrentState());
                    // The first main ship is checked by the "Scout" text in its ship data.
                    Assert.Contains("\"Scout\"", Shipyard.Instance.GetMainShipData(0));
                    game.Run("wait 2");
                    Assert.Contains("Your new ship is empty", game.Tree("PopupManager"));
                    FirstTimeFlow.Instance.fakeStatistics = false;
                    Assert.Equal(5250, PlayerData.Instance.SoftCurrency);
                    // The "ftf" achievement reads 1 after the restart.
                    Assert.Equal(1, Achievements.Instance.Get("ftf"));
                }
            }
        }

        [Fact]
        public void LoginConflictOffersBothAccountsAndTheChoiceLogsInWithIt()
        {
            using (var game = TestGame.Start())
            {
                // The conflict account is Ace at level 7 with 12345 shown as its currency; the
                // returned id is later compared with the stored playerId.
                var other = GameServer.GameServerStandIn.AddConflict(SystemInfo.deviceUniqueIdentifier, "Ace", 7, 12345, 77);
                game.WaitFor(() => TestGame.Find("LoginConflictPopupPrefab(Clone)") != null, 30, "the conflict popup");
                var popup = game.Tree("LoginConflictPopupPrefab(Clone)");
                Assert.Contains("Text \"Ace, level 7\"", popup);
                Assert.Contains("Text \"12345\"", popup);
                // The device's own account shows as "default, level 1", so the popup lists both
                // accounts.
                Assert.Contains("Text \"default, level 1\"", popup);

                // The first variant is the server account; confirming it must switch playerId,
                // nickname, tutorial state and currency to that account.
                game.Run("click FirstVariantButton");
                Assert.Contains("Continue as Ace, level 7?", game.Tree("LoginConfirmPopupPrefab(Clone)"));
                game.Run("call LoginConfirmPopupPrefab(Clone) YesNoPopup.OnYesButton");
                game.Boot();

                Assert.Equal(other, PlayerPrefs.GetString("playerId"));
                Assert.Equal("Ace", PlayerData.Instance.Nickname);
                Assert.Equal(FirstTimeFlow.FlowState.AllDone, FirstTimeFlow.Instance.GetCurrentState());
                Assert.Equal(12345, PlayerData.Instance.SoftCurrency);
            }
        }

        [Fact]
        public void KeepingTheDeviceGameEndsTheConflict()
        {
            using (var game = TestGame.Start())
            {
                GameServer.GameServerStandIn.AddConflict(SystemInfo.deviceUniqueIdentifier, "Ace", 7, 12345, 77);
                game.WaitFor(() => TestGame.Find("LoginConflictPopupPrefab(Clone)") != null, 30, "the conflict popup");
                // The second variant keeps the device account, so after confirming, the game stays
                // a new player in Buy1.
                game.Run("click SecondVariantButton");
                Assert.Contains("Continue as default, level 1?", game.Tree("LoginConfirmPopupPrefab(Clone)"));
                game.Run("call LoginConfirmPopupPrefab(Clone) YesNoPopup.OnYesButton");
                game.Boot();
                Assert.Equal("default", PlayerData.Instance.Nickname);
                Assert.Equal(FirstTimeFlow.FlowState.Buy1, FirstTimeFlow.Instance.GetCurrentState());
            }
        }

        [Fact]
        public void AFailedLoginOffersToTryAgain()
        {
            using (var game = TestGame.Start())
            {
                // The components on "Boot" run in order; index 1 is the version check, so stopping
                // the server after it makes the login step fail.
                var operations = TestGame.Find("Boot").GetComponents<AbstractOperation>();
                game.WaitFor(() => operations[1].IsCompleted, 30, "the version check");
                GameServer.GameServerStandIn.Stop();
                game.WaitFor(() => TestGame.Find("OkPopupPrefab(Clone)") != null, 30, "the error popup");
                Assert.Contains("Login failed", game.Tree("OkPopupPrefab(Clone)"));

                // The server is restarted before OK is pressed, so the retry that follows can log
                // in; pressing OK first would retry against a stopped server.
                GameServer.GameServerStandIn.Start(System.IO.Path.Combine(game.Folder, "server"), Server.ServerUrl.Current);
                game.Run("call OkPopupPrefab(Clone) GenericPopup.OnButton");
                game.Boot();
                Assert.Equal(FirstTimeFlow.FlowState.Buy1, FirstTimeFlow.Instance.GetCurrentState());
            }
        }

        [Fact]
        public void PopupsRunTheirActionsAndEscapeClosesTheTopOneFirst()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                var popups = PopupManager.Instance;
                var answers = new List<string>();
                // The tutorial popup is closed twice, with a wait after each, before the test
                // shows its own popups.
                game.Run("call TutorialPopup(Clone) TutorialPopup.Close");
                game.Run("wait 1");
                game.Run("call TutorialPopup(Clone) TutorialPopup.Close");
                game.Run("wait 1");

                // Titles and texts are "%KEY%" localization keys; "%SLOT_LOCKED%" must show as
                // "This slot is locked".
                popups.ShowOkPopup("%NOTICE%", "%SLOT_LOCKED%", "%OK%", () => answers.Add("ok"));
                Assert.Contains("This slot is locked", game.Tree("OkPopupPrefab(Clone)"));
                game.Run("call OkPopupPrefab(Clone) GenericPopup.OnButton");
                popups.ShowYesNoPopup("%REPLACE_SHIP_TITLE%", "%REPLACE_SHIP%", "%YES%", "%NO%", () => answers.Add("yes"), () => answers.Add("no"));
                game.Run("call YesNoPopupPrefab(Clone) YesNoPopup.OnYesButton");
                popups.ShowYesNoPopup("%REPLACE_SHIP_TITLE%", "%REPLACE_SHIP%", "%YES%", "%NO%", () => answers.Add("yes"), () => answers.Add("no"));
                game.Run("call YesNoPopupPrefab(Clone) YesNoPopup.OnNoButton");
                // Each button ran exactly its own callback, in the order the popups were shown.
                Assert.Equal(new[] { "ok", "yes", "no" }, answers);
                // "PopupPrefab(Clone)" is a substring of both the Ok and YesNo prefab names, so
                // this proves that no such popup is left.
                Assert.DoesNotContain("PopupPrefab(Clone)", game.Tree("PopupManager"));

                // A queue: one at a time, the callback after the last.
                var queue = new List<Popup> { Make("First"), Make("Second") };
                // Only the first queued popup is active; closing it activates the second, and the
                // callback runs only after the last one closes.
                popups.ShowPopupQueue(queue, () => answers.Add("queue done"));
                game.Run("wait 0.1");
                Assert.True(queue[0].gameObject.activeSelf);
                Assert.False(queue[1].gameObject.activeSelf);
                queue[0].Close();
                game.Run("wait 0.1");
                Assert.True(queue[1].gameObject.activeSelf);
                Assert.DoesNotContain("queue done", answers);
                queue[1].Close();
                game.Run("wait 0.1");
                Assert.Contains("queue done", answers);

                // Escape: the popup on the options tab closes first, then the tab goes back to the shipyard.
                FirstTimeFlow.Instance.SetState(FirstTimeFlow.FlowState.AllDone);
                UI.PlayerMenu.Instance.Switch(UI.PlayerMenuTabType.Options);
                popups.ShowOkPopup("%NOTICE%", "%SLOT_LOCKED%", "%OK%", null);
                popups.ShowYesNoPopup("", "%SOCIAL_LOGIN_TIP%", "%OK%", "%CANCEL%", () => answers.Add("yes"), () => answers.Add("no on escape"));
                // The first Escape hits the top YesNo popup and runs its "no" callback, while the
                // Ok popup below stays.
                game.Run("key Escape");
                Assert.Equal("no on escape", answers.Last());
                Assert.Contains("OkPopupPrefab(Clone)", game.Tree("PopupManager"));
                game.Run("key Escape");
                Assert.DoesNotContain("OkPopupPrefab(Clone)", game.Tree("PopupManager"));
                Assert.Equal(UI.PlayerMenuTabType.Options, UI.PlayerMenu.Instance.CurrentTab);
                // Once no popup is left, Escape moves the menu from Options back to Shipyard.
                game.Run("key Escape");
                Assert.Equal(UI.PlayerMenuTabType.Shipyard, UI.PlayerMenu.Instance.CurrentTab);
            }
        }

        [Fact]
        public void TheLoadingPopupTakesEscapeAndClosesThePopupsThatGoWithIt()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                var popups = PopupManager.Instance;
                var answers = new List<string>();
                // This YesNo popup is shown with all three flags true, and showing the loading
                // popup removes it.
                popups.ShowYesNoPopup("", "%SOCIAL_LOGOUT_TIP%", "%OK%", "%CANCEL%", () => answers.Add("yes"), () => answers.Add("no"), true, true, true);

                popups.ShowLoadPopup();
                game.Run("wait 0.1");
                Assert.DoesNotContain("YesNoPopupPrefab(Clone)", game.Tree("PopupManager"));
                var loading = TestGame.Find<LoadingPopup>();
                Assert.True(loading.gameObject.activeInHierarchy);
                // Without a cancel action Escape stops at the loading popup: the tutorial's dialog below stays.
                var before = game.Tree("PopupManager");
                game.Run("key Escape");
                // The tree is unchanged, so with no OnCancel set Escape closed nothing.
                Assert.Equal(before, game.Tree("PopupManager"));

                popups.HideLoadPopup();
                Assert.False(loading.gameObject.activeInHierarchy);
                popups.ShowLoadPopup();
                // OnCancel is set after the popup is shown; the answers then hold only
                // "cancelled", so the removed YesNo popup never ran its callbacks.
                loading.OnCancel = () => answers.Add("cancelled");
                game.Run("key Escape");
                Assert.Equal(new[] { "cancelled" }, answers);
            }
        }

        [Fact]
        public void TutorialDialogsShowTheirPopupWithTheLocalizedTextAndTheNickname()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                PlayerData.Instance.Nickname = "Rex";
                var flow = FirstTimeFlow.Instance;

                // Each key picks a layout (Top, Bottom, Middle or the Cigar prefab), and a new
                // dialog replaces the one before it.
                flow.ShowDialog("%TUTORIAL_2%");
                game.Run("wait 2");
                Assert.Contains("TutorialPopupTop", game.Tree("PopupManager"));
                flow.ShowDialog("%TUTORIAL_3%");
                game.Run("wait 2");
                var tree = game.Tree("PopupManager");
                Assert.Contains("TutorialPopupBottom", tree);
                Assert.DoesNotContain("TutorialPopupTop", tree);
                flow.ShowDialog("%TUTORIAL_6%");
                game.Run("wait 2");
                // The newline and spaces in the expected text place the Text node directly under
                // TutorialPopupMiddle in the tree.
                Assert.Contains("TutorialPopupMiddle\n      Text  Text \"Green cells show where a module fits.\"", game.Tree("PopupManager"));

                flow.ShowDialog("%TUTORIAL_25%");
                game.Run("wait 2");
                tree = game.Tree("PopupManager");
                // The nickname set earlier, "Rex", is filled into the localized text.
                Assert.Contains("TutorialPopupCigar(Clone)\n      Text  Text \"Your training is over, Rex. Good luck out there!\"", tree);
                Assert.DoesNotContain("TutorialPopupMiddle", tree);

                // Two parts: closing the first shows the second, here a bubble at the bottom.
                flow.ShowDialog("%TUTORIAL_23%");
                game.Run("wait 2");
                Assert.Contains("Text \"Welcome to the fleet, Rex!\"", game.Tree("PopupManager"));
                // Escape closes the first part of the two-part dialog, and after a wait the second
                // part appears as a bottom bubble.
                game.Run("key Escape");
                game.Run("wait 2");
                Assert.Contains("TutorialPopupBottom\n      Text  Text \"Swipe to your second ship.\"", game.Tree("PopupManager"));
            }
        }

        [Fact]
        public void BootOperationsRunInOrderAndTheRemoteSettingsWaitEndsAtItsTimeout()
        {
            var log = new List<string>();
            // Each log line is prefixed with the seconds since start, rounded to a whole number,
            // so the boot steps can be checked against time.
            Application.LogCallback listener = (message, trace, type) => log.Add(UnityEngine.Time.realtimeSinceStartup.ToString("0") + " " + message);
            Application.logMessageReceived += listener;
            try
            {
                using (var game = TestGame.Start())
                {
                    var operations = TestGame.Find("Boot").GetComponents<AbstractOperation>();
                    // Index 2 is the last boot operation, so waiting for it covers the whole
                    // chain.
                    game.WaitFor(() => operations[2].IsCompleted, 30, "the boot operations");

                    Assert.All(operations, o => Assert.True(o.IsCompleted));
                    Assert.False(Utils.GamesService.GamesServiceManager.Instance.IsLoggedIn());
                    var boot = log.Where(l => l.Contains("Boot operation")).ToList();
                    // No remote settings arrive in this test, so their wait runs to its 15-second
                    // timeout; the remaining steps and the login message then follow within that
                    // same rounded second.
                    Assert.Equal(new[] { "0 Boot operation: LoadRemoteSettingsOperation", "15 Boot operation: CheckVersionOperation",
                        "15 Boot operation: GameServiceInitOperation", "15 Boot operations done, logging in" }, boot);
                    game.Boot();
                }
            }
            finally
            {
                // The listener is removed in finally, so later tests never add to this log, even
                // when an assertion fails.
                Application.logMessageReceived -= listener;
            }
        }

        [Fact]
        public void RemoteSettingsArrivingEndTheWaitAtOnce()
        {
            using (var game = TestGame.Start())
            {
                // Raising the update right after start ends the remote settings wait at once, so
                // the menu scene loads in under 2 seconds instead of after the 15-second timeout.
                EngineStub.RemoteConfig.RaiseUpdated();
                game.WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "PlayerMenu", 30, "the menu");

                Assert.True(UnityEngine.Time.realtimeSinceStartup < 2);
                game.Boot();
            }
        }

        /// <summary>
        /// Builds a bare popup on a new GameObject, not from a prefab, so the queue test controls
        /// both popups directly.
        /// </summary>
        private static Popup Make(string name)
        {
            return new GameObject(name).AddComponent<Popup>();
        }
    }
}

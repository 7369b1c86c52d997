/*
 * Drives the game end to end through a TestGame session to check the profile features: the
 * nickname prompt reached from the tutorial, the option toggles and the language switch, the
 * games-service button, the credits, the profile card, levelling up and the battle time-scale
 * button. Each test starts a game and boots it. It then acts through TestGame.Run commands such as
 * click, type, key, wait and call, and reads the result from UI texts, from singletons or from the
 * object tree that Tree returns. Persistence is checked with Restart, which starts the game again
 * over the same data folder. WithPlayer edits the saved profile before such a restart, so any
 * setup the test writes itself must be uploaded and waited for before restarting.
 */
using System;
using System.IO;
using System.Linq;
using Data;
using Newtonsoft.Json.Linq;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ProfileTests
    {
        /// <summary>
        /// The player's profile on the server stand-in changed while the server is down (the input of a test), then the
        /// game started again over the same data folder.
        /// </summary>
        private static TestGame WithPlayer(TestGame game, Action<JObject> edit) => game.RestartWithProfile(edit);

        /// <summary>A new player whose tutorial has come to the name prompt, started again there.</summary>
        private static TestGame AtNamePrompt()
        {
            var game = TestGame.Start();
            game.Boot();
            // Stores the tutorial's progress as the Nickname state in the ftf achievement.
            // UploadFile sends it, and the one-second wait lets that upload finish before the
            // restart reads it back.
            Achievements.Instance.Set("ftf", (int) FirstTimeFlow.FlowState.Nickname);
            Achievements.Instance.UploadFile();
            game.Run("wait 1");
            // The restart makes the tutorial resume from saved data, the way a returning player
            // meets it, rather than from the state just set in memory.
            game = game.Restart();
            // Boot is given the NamePrompt scene, where the resumed tutorial lands.
            game.Boot("NamePrompt");
            return game;
        }

        /// <summary>
        /// A missing object or one without a Text component throws here, so a wrong path fails the
        /// test instead of comparing against null.
        /// </summary>
        private static string Text(string path) => TestGame.Find(path).GetComponent<Text>().text;

        /// <summary>
        /// Read again on every call, so the lambdas passed to WaitFor see scene changes.
        /// </summary>
        private static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        [Fact]
        public void ANicknameIsSavedOnTheServerAndOpensThePlayerMenu()
        {
            using (var game = AtNamePrompt())
            {
                // A name without a gender is refused: OK shows this error and the prompt stays
                // open.
                game.Run("type PromptWindow Rex");
                game.Run("click OkButton");
                Assert.Equal("Choose your gender first.", Text("NamePrompt/Error"));

                // With a gender picked, the same name is accepted, and Boot lets the game settle
                // in the scene that follows.
                game.Run("click FemaleButton");
                game.Run("click OkButton");
                game.Boot();

                Assert.Equal(FirstTimeFlow.FlowState.AfterFlow, FirstTimeFlow.Instance.GetCurrentState());
                Assert.Equal(Genders.Female, PlayerData.Instance.Gender);
                // The welcome line comes in a popup after a delay, hence the two-second wait
                // before reading PopupManager's tree.
                game.Run("wait 2");
                Assert.Contains("Welcome to the fleet, Rex!", game.Tree("PopupManager"));
                // A fresh start over the same data shows that the nickname and the finished
                // tutorial were saved, not only held in memory.
                using (var again = game.Restart())
                {
                    again.Boot();
                    Assert.Equal("Rex", PlayerData.Instance.Nickname);
                    Assert.Equal(FirstTimeFlow.FlowState.AfterFlow, FirstTimeFlow.Instance.GetCurrentState());
                }
            }
        }

        [Fact]
        public void NicknameRules()
        {
            using (var game = AtNamePrompt())
            {
                // A gender is picked first, so the only error left to show is the one about the
                // name.
                game.Run("click MaleButton");
                // Each case breaks one rule: 2 letters is under the minimum of 3, 13 letters is
                // over the maximum of 12, then a space, a hidden admin written with digits, and
                // guest written with a digit. Every case must leave the player on the prompt.
                foreach (var (name, error) in new[]
                {
                    ("ab", "The name is too short: at least 3 letters."),
                    ("Abcdefghijklm", "The name is too long: at most 12 letters."),
                    ("Rex Rex", "The name can't contain spaces."),
                    ("xX4dm1nXx", "The name can't contain \"admin\"."),
                    ("GU3ST", "The name \"guest\" is not allowed."),
                })
                {
                    game.Run("type PromptWindow " + name);
                    game.Run("click OkButton");
                    Assert.Equal(error, Text("NamePrompt/Error"));
                    Assert.Equal("NamePrompt", Scene);
                }

                // Twelve characters, and a word of the brown list is refused only as the whole name.
                game.Run("type PromptWindow Captain_Rex1");
                game.Run("click OkButton");
                game.Boot();
                Assert.Equal("Captain_Rex1", PlayerData.Instance.Nickname);
            }
        }

        [Fact]
        public void OptionTogglesChangeTheirSettingsAndSurviveARestart()
        {
            using (var first = TestGame.Start())
            {
                first.Boot();
                PlayerMenu.Instance.Switch(PlayerMenuTabType.Options);
                // Each click flips one setting from its starting value: sound goes from on to off,
                // while the expert view and recording go from off to on.
                first.Run("click SoundToggle");
                first.Run("click ExpertToggle");
                first.Run("click RecordingToggle");

                Assert.False(Settings.Instance.SoundEnabled);
                Assert.True(Settings.Instance.ExpertModuleView);
                Assert.True(Settings.Instance.RecordingEnabled);
                // -80 is the master volume while sound is off; 0, checked at the end, is the value
                // with sound on.
                Assert.Equal(-80f, MasterVolume());
                PlayerMenu.Instance.Switch(PlayerMenuTabType.Shipyard);

                // The volume is checked before the Options tab is opened, so the restart must
                // restore the mixer level at boot and not only the toggles.
                using (var game = first.Restart())
                {
                    game.Boot();
                    Assert.Equal(-80f, MasterVolume());
                    PlayerMenu.Instance.Switch(PlayerMenuTabType.Options);
                    var tree = game.Tree("OptionsTab");
                    // Tree rows read as the object name, two spaces, then the component and its
                    // state.
                    Assert.Contains("SoundToggle  Toggle off", tree);
                    Assert.Contains("ExpertToggle  Toggle on", tree);
                    Assert.Contains("RecordingToggle  Toggle on", tree);
                    // Turning sound back on must bring the master volume to 0 at once.
                    game.Run("click SoundToggle");
                    Assert.Equal(0f, MasterVolume());
                }
            }
        }

        private static float MasterVolume()
        {
            // Reads the mixer from AudioManager's private m_masterMixer field by reflection, so
            // the value checked is the one the game itself set.
            var mixer = (UnityEngine.Audio.AudioMixer) typeof(Audio.AudioManager)
                .GetField("m_masterMixer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(Audio.AudioManager.Instance);
            float volume;
            // GetFloat returns false when the mixer has no masterVolume parameter, and that fails
            // the test instead of returning a default.
            Assert.True(mixer.GetFloat("masterVolume", out volume));
            return volume;
        }

        [Fact]
        public void SwitchingTheLanguageChangesTheTextsAndReloadsThePlayerMenu()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                PlayerMenu.Instance.Switch(PlayerMenuTabType.Options);
                // Kept so the wait below can tell when a new PlayerMenu instance has replaced this
                // one.
                var menu = PlayerMenu.Instance;
                // One click switches to Russian, and the Options labels change at once, before any
                // reload.
                game.Run("click LanguageButton");
                Assert.Equal("Подключить", Text("OptionsTab/GamesServiceLabel"));
                Assert.Equal("RU", Text("OptionsTab/LanguagesIdLabel"));

                PlayerMenu.Instance.Switch(PlayerMenuTabType.Shipyard);
                // The wait ends only when PlayerMenu.Instance is non-null and a different object,
                // which means the menu has been rebuilt.
                game.WaitFor(() => PlayerMenu.Instance != null && PlayerMenu.Instance != menu, 10, "the reloaded menu");
                game.Boot();
                Assert.Equal("Пустой слот", Text("YardUI/ShipName"));
                // The locale id is lowercase, while the label shows RU.
                Assert.Equal("ru", Utils.Localization.Localizer.Instance.GetActiveLocale());
            }
        }

        [Fact]
        public void TheGamesServiceButtonSignsInOnlyWhenTheServiceLetsItAndSignsOut()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                PlayerMenu.Instance.Switch(PlayerMenuTabType.Options);
                // No login is allowed yet, so the click fails and the label stays Connect. The
                // half-second wait gives the sign-in attempt time to finish.
                game.Run("click GamesServiceButton");
                game.Run("wait 0.5");
                Assert.Equal("Connect", Text("OptionsTab/GamesServiceLabel"));

                // AllowLogin lets the next sign-in succeed under the given account id.
                EngineStub.SocialAccount.AllowLogin("g-17");
                game.Run("click GamesServiceButton");
                game.Run("wait 0.5");
                Assert.Equal("Connected", Text("OptionsTab/GamesServiceLabel"));
                Assert.True(Utils.GamesService.GamesServiceManager.Instance.IsLoggedIn());

                // A click while signed in signs out at once, with no wait needed.
                game.Run("click GamesServiceButton");
                Assert.Equal("Connect", Text("OptionsTab/GamesServiceLabel"));
                Assert.False(Utils.GamesService.GamesServiceManager.Instance.IsLoggedIn());
            }
        }

        [Fact]
        public void CreditsScrollToTheEndAndClose()
        {
            using (var game = TestGame.Start())
            {
                game.Boot();
                PlayerMenu.Instance.Switch(PlayerMenuTabType.Options);
                game.Run("click CreditsButton");
                var scroll = TestGame.Find<UI.Popup.Credits>().GetComponentInChildren<ScrollRect>();
                Assert.StartsWith("SHIPYARD", Text("CreditsPopup(Clone)/CreditsText"));
                // verticalNormalizedPosition drops as the content scrolls toward its end; after 5
                // seconds it must have fallen by more than 0.4.
                var start = scroll.verticalNormalizedPosition;
                game.Run("wait 5");
                Assert.True(scroll.verticalNormalizedPosition < start - 0.4f);

                // Nothing is clicked here: the popup must close on its own within 30 seconds.
                game.WaitFor(() => TestGame.Find<UI.Popup.Credits>() == null, 30, "the credits to close");
            }
        }

        [Fact]
        public void TheProfileCardShowsLevelTitleLeagueAndStatistics()
        {
            using (var first = TestGame.Start())
            {
                first.Boot();
                // These counters feed the statistics lines. They are uploaded and given a second
                // to finish before the profile edit and restart.
                Achievements.Instance.Set("BattlesWon", 4);
                Achievements.Instance.Set("BattlesLost", 2);
                Achievements.Instance.Set("ShipsDestroyed", 7);
                Achievements.Instance.UploadFile();
                first.Run("wait 1");

                // Level 5, experience 120 and rating 300 go into the saved profile. The card must
                // then show them together with the title Midshipman and Silver League.
                using (var game = WithPlayer(first, p => { p["nickname"] = "Ace"; p["level"] = 5; p["experience"] = 120; p["rating"] = 300; }))
                {
                    game.Boot();
                    game.Run("click MainMenu/ProfileButton");

                    Assert.Equal("Ace", Text("Profile/PlayerName"));
                    Assert.Equal("Midshipman", Text("Profile/PlayerTitle"));
                    Assert.Equal("Silver League", Text("Profile/LeagueName"));
                    // With rating 300 the league bar is a quarter full; the value is compared to
                    // three decimal places.
                    Assert.Equal(0.25f, TestGame.Find("Profile/LeagueProgress").GetComponent<Image>().fillAmount, 3);
                    // The lines come in this fixed order, each ending with a newline. 3900 is the
                    // total shown for level 5, and Techs unlocked is 0 because none were set.
                    Assert.Equal("Level : 5\nVictories : 4\nLeague : Silver League\nRating : 300\nExperience : 120 / 3900\n"
                        + "Defeats : 2\nTechs unlocked : 0\nShips destroyed : 7\n", Text("Profile/Text"));
                }
            }
        }

        [Fact]
        public void ExperiencePastTheThresholdRaisesTheLevelAndShowsTheLevelAndShipPopups()
        {
            using (var first = TestGame.Start())
            {
                first.Boot();
                // Level 3 with 2190 experience is close enough to the next level that the daily
                // quest reward pushes it over.
                using (var game = WithPlayer(first, p => { p["level"] = 3; p["experience"] = 2190; }))
                {
                    game.Boot();
                    // Claiming quest 1's reward is what adds the experience.
                    ServerManager.Instance.GetRewardDailyQuest("1");
                    game.WaitFor(() => TestGame.Find("LevelUpPopup(Clone)") != null, 10, "the level-up popup");

                    // The level becomes 4 and 90 experience is left over, which is the reward
                    // minus what level 3 still needed.
                    Assert.Equal("4", Text("LevelUpPopup(Clone)/LevelNumber"));
                    Assert.Equal(4, PlayerData.Instance.PlayerLevel);
                    Assert.Equal(90, PlayerData.Instance.PlayerExperience);
                    // The blueprint popup is not shown while the level-up popup is open.
                    Assert.Null(TestGame.Find<UI.Popup.BlueprintUnlockPopup>());

                    game.WaitFor(() => TestGame.Find("LevelUpPopup(Clone)") == null, 10, "the level-up popup to close");
                    game.Run("wait 0.1");
                    // Once the level-up popup has closed, the popup for the Frigate blueprint that
                    // level 4 unlocks appears.
                    Assert.Equal("Frigate", TestGame.Find<UI.Popup.BlueprintUnlockPopup>().blueprint.name);
                }
            }
        }

        [Fact]
        public void TheTimeScaleButtonSpeedsUpTheBattleAndARetreatShowsATip()
        {
            using (var first = TestGame.Start())
            {
                first.Boot();
                // A Scout with two guns, ready for battle.
                ServerManager.Instance.UploadShip(Resources.Load<TextAsset>("TutorialEnemies/Battle2").text, 0, true);
                // The wait lets the upload finish before the profile is edited and the game
                // restarted.
                first.Run("wait 1");

                using (var game = WithPlayer(first, p => p["level"] = 3))
                {
                    game.Boot();
                    // The offers shown on entering the menu.
                    game.Run("key Escape");
                    game.Run("click YardUI/BottomNav/BattleButton");
                    // The battle button opens the opponent picker. The test waits for
                    // RerollManager to exist, then one more second before pressing Fight.
                    game.WaitFor(() => TestGame.Find<RerollManager>() != null, 30, "the opponent");
                    game.Run("wait 1");
                    game.Run("click Reroll/FightButton");
                    // The battle has begun once BattleScene is active and both ships exist.
                    game.WaitFor(() => Scene == "BattleScene" && UnityEngine.Object.FindObjectsOfType<Ship>().Length == 2, 30, "the battle");

                    // The button cycles the speed x1, x2, x5 and back to x1. The fourth click
                    // leaves it at x2, so the last check shows that leaving the battle resets it.
                    Assert.Equal("x1", Text("BattleUI/TimeScale/XText"));
                    game.Run("click BattleUI/TimeScale");
                    Assert.Equal(2f, Time.timeScale);
                    game.Run("click BattleUI/TimeScale");
                    Assert.Equal(5f, Time.timeScale);
                    Assert.Equal("x5", Text("BattleUI/TimeScale/XText"));
                    game.Run("click BattleUI/TimeScale");
                    Assert.Equal(1f, Time.timeScale);
                    game.Run("click BattleUI/TimeScale");

                    // Escape asks whether to leave, and calling YesNoPopup.OnYesButton confirms
                    // the retreat.
                    game.Run("key Escape");
                    game.Run("call YesNoPopupPrefab(Clone) YesNoPopup.OnYesButton");
                    // The tip text stays empty until the result is filled in.
                    game.WaitFor(() => Text("BattleResultPopup/TipText") != "", 30, "the result");
                    Assert.Equal("A ship without guns can't win: protect your weapons.", Text("BattleResultPopup/TipText"));

                    // OK becomes interactable only after the result popup has finished, so the
                    // test waits for it rather than clicking at once.
                    game.WaitFor(() => TestGame.Find("BattleResultPopup/OkButton").GetComponent<Button>().IsInteractable(), 30, "the OK button");
                    game.Run("click BattleResultPopup/OkButton");
                    game.WaitFor(() => Scene == "PlayerMenu", 30, "the menu");
                    // Back in the menu the time scale is 1 again, although the battle was left at
                    // x2.
                    Assert.Equal(1f, Time.timeScale);
                }
            }
        }
    }
}

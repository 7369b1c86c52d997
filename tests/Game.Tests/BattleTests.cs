/*
 * Drives the game end to end through TestGame, sending UI commands by scene-tree path (clicks, key
 * presses, method calls and waits) and then checking battle state on scene objects, singletons and
 * PlayerData. Most tests start from PlayerWithShip, which uploads a ship layout to slot 0 and
 * boots again with an edited profile. They reach a battle either through the yard's battle button,
 * WaitForOpponent and Fight, or through PausedBattleAt when they need to deal damage by hand.
 * Private fields are read by reflection through Field. Game events are observed by attaching
 * delegates to EventManager for the length of a wait and detaching them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Data;
using EngineStub;
using ShipBuilding;
using ShipBuilding.Modules;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Module = ShipBuilding.Modules.Module;
using Xunit;

namespace Game.Tests
{
    /// <summary>Issue 5: the opponent screen, the fight, its end and rewards, the tutorial battles, leagues and FFA.</summary>
    public class BattleTests
    {
        /// <summary>A Frigate with every weapon of the config, a shield, point defense and armour.</summary>
        private const string Frigate = "{\"blueprint\":\"Frigate\",\"modules\":["
            + "{\"id\":\"Engine1x1\",\"x\":1,\"y\":0},{\"id\":\"Engine1x1\",\"x\":2,\"y\":0},{\"id\":\"Engine1x1\",\"x\":3,\"y\":0},"
            + "{\"id\":\"Reactor1x1\",\"x\":1,\"y\":1},{\"id\":\"Armor1x1\",\"x\":0,\"y\":1},{\"id\":\"Armor1x1\",\"x\":4,\"y\":1},"
            + "{\"id\":\"Reactor2x2\",\"x\":1,\"y\":2},{\"id\":\"Shield1x1\",\"x\":3,\"y\":2},{\"id\":\"Ballistic1x2\",\"x\":0,\"y\":2},"
            + "{\"id\":\"Piercing1x2\",\"x\":4,\"y\":2},{\"id\":\"Missile1x2\",\"x\":1,\"y\":4},{\"id\":\"Laser1x1\",\"x\":3,\"y\":4},"
            + "{\"id\":\"Mine1x1\",\"x\":0,\"y\":4},{\"id\":\"Shotgun1x1\",\"x\":4,\"y\":4},{\"id\":\"PointDefense1x1\",\"x\":2,\"y\":6},"
            + "{\"id\":\"Scrap1x1\",\"x\":3,\"y\":5}]}";

        /// <summary>A Scout whose only gun is a piercing one.</summary>
        private const string PiercingScout = "{\"blueprint\":\"Scout\",\"modules\":["
            + "{\"id\":\"Engine1x1\",\"x\":1,\"y\":0},{\"id\":\"Reactor1x1\",\"x\":1,\"y\":1},{\"id\":\"Piercing1x2\",\"x\":1,\"y\":2}]}";

        // ---------------- jobs ----------------

        [Fact]
        public void TheBattleButtonShowsTheOpponentARerollCostsItsPriceAndTheCountdownStartsTheFight()
        {
            // A player five levels past the start gets a real opponent screen with a countdown.
            // The first opponent served is a Pirate Scout and the next is a Pirate Corvette.
            using (var game = PlayerWithShip(Frigate))
            {
                // The battle button loads RerollScene. WaitForOpponent then waits until the enemy
                // name label has text, because the label exists before the opponent arrives.
                game.Run("click YardUI/BottomNav/BattleButton");
                WaitForOpponent(game);
                Assert.Equal("Pirate Scout", Label("Reroll/EnemyNameText"));
                Assert.Equal("Scout", Label("Reroll/EnemyClassText"));
                // Two guns and two armour plates of the four weapon/defense modules.
                Assert.Contains("Ballistic  Slider 0.5", game.Tree("Reroll"));
                Assert.Contains("Armor  Slider 0.5", game.Tree("Reroll"));
                // The price label reads 5, and the lines below check that exactly this amount
                // leaves HardCurrency.
                Assert.Equal("5", Label("Reroll/RerollButton/Price"));

                // Hard currency is taken just before the click so the charge is checked as a
                // difference, whatever the profile started with.
                var hard = PlayerData.Instance.HardCurrency;
                game.Run("click Reroll/RerollButton");
                // The wait keys on the name change rather than on a fixed delay, since the new
                // opponent arrives from the server.
                game.WaitFor(() => Label("Reroll/EnemyNameText") == "Pirate Corvette", 10, "another opponent");
                Assert.Equal(hard - 5, PlayerData.Instance.HardCurrency);

                // Four seconds after the reroll the scene is still RerollScene, so the countdown
                // has not run out. The fight then has to start within 15 more seconds without any
                // click on FightButton.
                game.Run("wait 4");
                Assert.Equal("RerollScene", Scene);
                game.WaitFor(() => Ships.Count == 2, 15, "the fight after the countdown");
                // Sorting the sides and comparing them with EnemySide then FriendSide proves there
                // is exactly one ship on each side.
                Assert.Equal(new[] { BattleManager.EnemySide, BattleManager.FriendSide }, Ships.Select(s => s.Side).OrderBy(s => s));
            }
        }

        [Fact]
        public void AFailedRerollKeepsTheLastOpponentAndItsCountdown()
        {
            // The server is stopped only after the first opponent has been shown, so that opponent
            // must survive two failed rerolls.
            using (var game = PlayerWithShip(Frigate))
            {
                game.Run("click YardUI/BottomNav/BattleButton");
                WaitForOpponent(game);
                // With the server stopped, both reroll clicks fail. The countdown must still start
                // the fight against the opponent already on screen, and no exception may reach
                // World.Exceptions.
                GameServer.GameServerStandIn.Stop();
                game.Run("click Reroll/RerollButton");
                game.Run("wait 1");
                // A second click one second after the first checks that a repeated failure leaves
                // the screen working as well.
                game.Run("click Reroll/RerollButton");
                game.WaitFor(() => Ships.Count == 2, 15, "the fight against the last opponent");
                Assert.Empty(World.Exceptions);
            }
        }

        [Fact]
        public void AFailedFirstFetchGoesBackToTheSlot()
        {
            using (var game = PlayerWithShip(Frigate))
            {
                // Stopping the server before the battle button makes the very first opponent
                // request fail. RerollScene still opens, and the game must return to PlayerMenu
                // with the doors open within 30 seconds.
                GameServer.GameServerStandIn.Stop();
                game.Run("click YardUI/BottomNav/BattleButton");
                game.WaitFor(() => Scene == "RerollScene", 10, "the opponent screen");
                game.WaitFor(() => Scene == "PlayerMenu" && UI.Doors.Instance.IsOpen, 30, "the yard");
            }
        }

        [Fact]
        public void BothShipsFireEveryWeaponAndUseTheirShieldsUntilOneSideHasNoGuns()
        {
            using (var game = PlayerWithShip(Frigate))
            {
                game.Run("click YardUI/BottomNav/BattleButton");
                WaitForOpponent(game);
                // Each pass records the current class label, clicks reroll and waits until the
                // label differs from it and is not empty. After two rerolls the third opponent
                // served is a Pirate Frigate.
                for (var i = 0; i < 2; i++)
                {
                    var name = Label("Reroll/EnemyClassText");
                    game.Run("click Reroll/RerollButton");
                    game.WaitFor(() => Label("Reroll/EnemyClassText") != name && Label("Reroll/EnemyClassText") != "", 10, "a reroll");
                }
                Assert.Equal("Pirate Frigate", Label("Reroll/EnemyNameText"));
                // Fight at five times speed, because the poll below must last until the whole
                // battle ends.
                Fight(game);

                // Weapons and point defenses are collected once, at the start. The poll tests them
                // against null because components of destroyed modules compare equal to null in
                // Unity.
                var weapons = Ships.SelectMany(s => s.GetComponentsInChildren<Gun>()).ToList();
                var pointDefenses = Ships.SelectMany(s => s.GetComponentsInChildren<PointDefense>()).ToList();
                // Two EnergyShield objects means one on each ship: the player's Shield1x1 and the
                // enemy frigate's own.
                var shields = UnityEngine.Object.FindObjectsOfType<EnergyShield>().ToList();
                Assert.Equal(2, shields.Count);
                var fired = new HashSet<Type>();
                var engaged = false;
                var absorbed = shields.ToDictionary(s => s, s => false);
                var soaked = false;
                var destroyed = 0;
                // Counts every ModuleDestroyedEvent from either ship for as long as the delegate
                // is attached.
                EventManager.EventDelegate<ModuleDestroyedEvent> onDestroyed = e => destroyed++;
                EventManager.Attach(onDestroyed);
                // Each weapon's starting m_timeToNextAttack is the baseline. A poll that reads a
                // higher value than the one before means the timer was reset by a shot. For
                // example, 0.2 followed by 1.5 counts as a shot, while 1.5 followed by 1.3 is only
                // the countdown running.
                var cooldowns = weapons.ToDictionary(w => w, w => Field<float>(w, "m_timeToNextAttack"));
                game.WaitFor(() =>
                {
                    // A weapon fires when its cooldown starts again; point defense when it takes aim at a projectile.
                    foreach (var w in weapons.Where(w => w != null))
                    {
                        if (Field<float>(w, "m_timeToNextAttack") > cooldowns[w])
                            fired.Add(w.GetType());
                        // The stored value is refreshed on every poll, so only a reset counts, not
                        // the time between polls.
                        cooldowns[w] = Field<float>(w, "m_timeToNextAttack");
                    }
                    // A point-defense shoot timer above 0.4 is taken as the turret having aimed at
                    // a projectile. The flag uses |= so it stays set once seen.
                    engaged |= pointDefenses.Any(p => p != null && Field<float>(p, "m_shootTimer") > 0.4f);
                    // A shield is marked once its m_strength drops below its m_absorb value at any
                    // poll. The assertion below requires this for both shields.
                    foreach (var s in shields.Where(s => s != null))
                        absorbed[s] |= Field<float>(s, "m_strength") < Field<float>(s, "m_absorb");
                    // The scrap launcher's junk (30 hit points each) takes the enemy's shots.
                    soaked |= UnityEngine.Object.FindObjectsOfType<Scrap>().Any(s => Field<float>(s, "m_hp") < 30f);
                    // The poll ends when the result popup is ready to be escaped. Up to 600
                    // seconds are allowed for the full fight.
                    return BattleResultPopup.isReadyToEscapeWindow;
                }, 600, "the end of the fight");
                // Detaching here stops the counter from running during the assertions and later
                // battles.
                EventManager.Detach(onDestroyed);

                // The sorted names of the weapon types that fired must match this list exactly, so
                // a missing kind or an extra one fails.
                Assert.Equal(new[] { "Gun", "Laser", "MineLauncher", "Missile", "PiercingBallistic", "ScrapLauncher", "Shotgun" },
                    fired.Select(t => t.Name).OrderBy(n => n));
                Assert.True(engaged, "point defense took aim at a missile or mine");
                Assert.All(absorbed.Values, Assert.True);
                Assert.True(soaked, "scrap took enemy shots");
                Assert.True(destroyed > 0);
                // The killing-blow text and at least one ship with HasGuns false together show
                // that the battle ended because one side ran out of guns.
                Assert.Equal("Guns destroyed", Label("BattleResultPopup/KillingBlowText"));
                Assert.Contains(Ships, s => !s.HasGuns());
            }
        }

        [Fact]
        public void EscapeOffersToForfeitAndYesLosesTheBattle()
        {
            using (var game = PlayerWithShip(Frigate))
            {
                game.Run("click YardUI/BottomNav/BattleButton");
                WaitForOpponent(game);
                // Normal speed keeps the fight running while the forfeit popup is opened, refused
                // and confirmed.
                Fight(game, false);

                // Escape opens a yes/no popup under PopupManager. Answering No must close it, and
                // one second later both ships must still be in battle.
                game.Run("key Escape");
                Assert.Contains("Leave the battle? It will count as a defeat.", game.Tree("PopupManager"));
                game.Run("call YesNoPopupPrefab(Clone) YesNoPopup.OnNoButton");
                Assert.DoesNotContain("YesNoPopupPrefab", game.Tree("PopupManager"));
                game.Run("wait 1");
                Assert.All(Ships, s => Assert.True(s.isInBattle));

                game.Run("key Escape");
                // Answering Yes ends the battle as a loss: PlayerWonLastMatch is false, the
                // killing blow reads Forfeit and the top image uses the defeat sprite.
                game.Run("call YesNoPopupPrefab(Clone) YesNoPopup.OnYesButton");
                game.WaitFor(() => BattleResultPopup.isReadyToEscapeWindow, 30, "the result");
                Assert.False(BehaviourSingleton<BattleManager>.Instance.PlayerWonLastMatch);
                Assert.Equal("Forfeit", Label("BattleResultPopup/KillingBlowText"));
                Assert.Equal("DefeatTopSprite", TestGame.Find("BattleResultPopup/TopImage").GetComponent<Image>().sprite.name);
            }
        }

        [Fact]
        public void AWinAddsTheServersRewardsAndOkGoesBackToTheYardWithTheRepairTimerRunning()
        {
            using (var game = PlayerWithShip(Frigate))
            {
                // A named tuple snapshot of soft, hard and XP, so each reward is checked as a
                // difference.
                var before = (soft: PlayerData.Instance.SoftCurrency, hard: PlayerData.Instance.HardCurrency, xp: PlayerData.Instance.PlayerExperience);
                game.Run("click YardUI/BottomNav/BattleButton");
                WaitForOpponent(game);
                Fight(game);
                game.WaitFor(() => BattleResultPopup.isReadyToEscapeWindow, 600, "the result");

                Assert.True(BehaviourSingleton<BattleManager>.Instance.PlayerWonLastMatch);
                Assert.Equal("VictoryTopSprite", TestGame.Find("BattleResultPopup/TopImage").GetComponent<Image>().sprite.name);
                // The config's battle numbers: win soft 300 and XP 300 plus up to 200 for the share of enemy cells
                // destroyed, 1 hard, rating +10.
                var soft = PlayerData.Instance.SoftCurrency - before.soft;
                // The soft reward lies between the base 300 and the full 300 plus 200, depending
                // on how much of the enemy was destroyed.
                Assert.InRange(soft, 300, 500);
                // The label shows the amount after TextNumberDotDivider.Convert, so the expected
                // text is converted the same way instead of being compared as plain digits.
                Assert.Equal(TextNumberDotDivider.Convert(soft.ToString()), Label("BattleResultPopup/SoftAmount"));
                // XP and soft rewards share the same base and the same destroyed-share bonus, so
                // the two gains must be equal.
                Assert.Equal(soft, PlayerData.Instance.PlayerExperience - before.xp);
                Assert.Equal(before.hard + 1, PlayerData.Instance.HardCurrency);
                // This profile starts at rating 0, so one win leaves both the stored rating and
                // the label at 10.
                Assert.Equal(10, PlayerData.Instance.Rating);
                Assert.Equal("10", Label("BattleResultPopup/PlayerRatingText"));

                game.Run("click BattleResultPopup/OkButton");
                // The wait needs both the repair timer object and non-empty text in it, as Label
                // reads the text of whatever Find returns.
                game.WaitFor(() => Scene == "PlayerMenu" && TestGame.Find("RepairTimer/Container/Time") != null && Label("RepairTimer/Container/Time") != "", 30, "the yard");
                // The timer must read 14 or 15 minutes, which shows a repair of about fifteen
                // minutes has already started counting down.
                Assert.Matches(@"^1[45]:\d\d$", Label("RepairTimer/Container/Time"));
            }
        }

        [Fact]
        public void MusicStoppedWhileFadingInFadesOutAndStops()
        {
            // Only a booted game is needed here, with no ship or battle.
            using (var game = TestGame.Start())
            {
                game.Boot();
                var audio = Audio.AudioManager.Instance;
                // StopMusic is called half a second into the menu track, while it is still fading
                // in. Three seconds later, no AudioSource may still be playing MenuMusic.
                audio.PlayMusic(Audio.AudioManager.Music.Menu);
                game.Run("wait 0.5");
                audio.StopMusic();
                game.Run("wait 3");
                Assert.DoesNotContain(audio.GetComponentsInChildren<AudioSource>(), s => s.isPlaying && s.clip.name == "MenuMusic");
            }
        }

        [Fact]
        public void APracticeBattleGivesNoRewardAndGoesBackToItsSlotWithoutRepair()
        {
            using (var game = PlayerWithShip(Frigate))
            {
                // Soft, XP and rating are snapshotted together so one tuple comparison at the end
                // proves the practice battle changed none of them.
                var before = (soft: PlayerData.Instance.SoftCurrency, xp: PlayerData.Instance.PlayerExperience, rating: PlayerData.Instance.Rating);
                // The practice button starts the fight directly from the yard, with no opponent
                // screen and no countdown.
                game.Run("click YardUI/BottomNav/PracticeButton");
                game.WaitFor(() => Ships.Count == 2, 30, "the practice fight without a countdown");
                // Two TimeScale clicks speed the battle up. The assertion at the end checks that
                // Time.timeScale is back to 1 once the player is in the yard again.
                game.Run("click BattleUI/TimeScale");
                game.Run("click BattleUI/TimeScale");
                // The forfeit popup, still open as the enemy falls, confirmed then: the win stands.
                game.Run("key Escape");
                // Up to 600 seconds pass with the forfeit popup open, until the player's win is
                // recorded.
                game.WaitFor(() => BehaviourSingleton<BattleManager>.Instance.PlayerWonLastMatch, 600, "the win");
                // Confirming Yes after the win must succeed with empty output and must not turn
                // the result into a defeat.
                Assert.Equal("", game.Run("call YesNoPopupPrefab(Clone) YesNoPopup.OnYesButton"));
                Assert.True(BehaviourSingleton<BattleManager>.Instance.PlayerWonLastMatch);
                game.WaitFor(() => Scene == "PlayerMenu" && TestGame.Find("YardUI/BottomNav/BattleButton") != null, 600, "the yard");
                game.Run("wait 1");

                Assert.Equal(before, (PlayerData.Instance.SoftCurrency, PlayerData.Instance.PlayerExperience, PlayerData.Instance.Rating));
                // No repair timer is shown after a practice battle.
                Assert.Null(TestGame.Find("RepairTimer/Container"));
                Assert.Equal(1f, Time.timeScale);
            }
        }

        [Fact]
        public void TheTutorialsThreeBattlesFightItsOwnEnemiesAndPauseOnTheHealthGrid()
        {
            using (var game = TestGame.Start())
            {
                // A fresh profile, still in the tutorial, with no ship uploaded.
                game.Boot();
                // Run checks that each command returns empty output and then waits 2 seconds. The
                // first corvette is bought and opened in the editor.
                Run(game, "click YardUI/BottomNav/BuyShipButton", "click BuyUI/Categories/Corvette", "click BuyUI/BuyNewShipUI/Buy",
                    "click YardUI/BottomNav/EditShipButton");
                // Module button 0 is dragged onto two cells of the ship in slot 0 before the first
                // tutorial battle.
                Place(0, 0, "Cell_1_2");
                Place(0, 0, "Cell_1_3");
                Run(game, "click BuildUI/CostPanel/Accept", "click YardUI/BottomNav/BattleButton");
                game.WaitFor(() => Ships.Count == 2, 30, "battle 1");
                // The tutorial's first battle is against its own enemy, Rookie Raider, not a
                // server opponent.
                Assert.Equal("Rookie Raider", BehaviourSingleton<BattleManager>.Instance.EnemyName);
                // In a tutorial battle, Escape opens no forfeit popup.
                game.Run("key Escape");
                Assert.DoesNotContain("YesNoPopupPrefab", game.Tree("PopupManager"));
                Finish(game);

                // Before the second battle an item is bought with soft currency in the tech
                // screen. Its button, index 1, is then placed 0.55 up from Cell_1_2, because a 1x2
                // module is held by its centre.
                Run(game, "click PlayerMenu/MainMenu/TechButton", "call ItemPanel(Clone) ItemPanel.BuyItemForSoft",
                    "click PlayerMenu/MainMenu/ShipyardButton", "click YardUI/BottomNav/EditShipButton");
                Place(1, 0, "Cell_1_2", 0.55f);
                Run(game, "click BuildUI/CostPanel/Accept", "click YardUI/BottomNav/BattleButton");
                var halfHealth = false;
                // The flag is set by the first ModuleLostHalfHealth event, and the delegate is
                // detached as soon as the wait succeeds.
                EventManager.EventDelegate<ModuleLostHalfHealth> onHalf = e => halfHealth = true;
                EventManager.Attach(onHalf);
                game.WaitFor(() => halfHealth, 120, "a module at half health in battle 2");
                EventManager.Detach(onHalf);
                Assert.Equal("Raider Pack", BehaviourSingleton<BattleManager>.Instance.EnemyName);
                // Two seconds after a module falls to half health, both ships are out of battle:
                // the tutorial has paused the fight. Clicking the health meter must resume it.
                game.Run("wait 2");
                Assert.All(Ships, s => Assert.False(s.isInBattle));
                game.Run("click BattleUI/HealthMeter");
                Assert.All(Ships, s => Assert.True(s.isInBattle));
                Finish(game);

                // For the third battle the player moves to the next slot, buys it, and buys and
                // edits a second corvette.
                Run(game, "click YardUI/NextSlot", "click LockedSlot/BuySlotButton", "click YardUI/BottomNav/BuyShipButton",
                    "click BuyUI/Categories/Corvette", "click BuyUI/BuyNewShipUI/Buy", "click YardUI/BottomNav/EditShipButton");
                // The first module button is clicked before the two drags onto the ship in slot 1.
                Assert.True(Ui.Click(ModuleButton(0)));
                Place(0, 1, "Cell_1_2");
                Place(0, 1, "Cell_1_3");
                Run(game, "click BuildUI/CostPanel/Accept", "click YardUI/BottomNav/BattleButton");
                game.WaitFor(() => Ships.Count == 2, 30, "battle 3");
                Assert.Equal("Raider Captain", BehaviourSingleton<BattleManager>.Instance.EnemyName);
                Finish(game);

                // After the third tutorial win the flow moves to the name prompt, and
                // FirstTimeFlow reports the Nickname state.
                game.WaitFor(() => Scene == "NamePrompt", 30, "the name prompt");
                Assert.Equal(FirstTimeFlow.FlowState.Nickname, FirstTimeFlow.Instance.GetCurrentState());
            }
        }

        [Fact]
        public void TheThirdWinEntersTheIronLeagueAndTheLeaderboardListsThePlayerThere()
        {
            using (var game = PlayerWithShip(Frigate))
            {
                // Three wins in a row. Before the second and third, instant repair is used and the
                // loop waits until the repair timer container is gone, since the battle button
                // needs a repaired ship.
                for (var win = 1; win <= 3; win++)
                {
                    if (win > 1)
                    {
                        game.Run("click RepairTimer/Container/InstantRepair");
                        game.WaitFor(() => TestGame.Find("RepairTimer/Container") == null, 10, "the repair");
                    }
                    game.Run("click YardUI/BottomNav/BattleButton");
                    WaitForOpponent(game);
                    Fight(game);
                    game.WaitFor(() => BattleResultPopup.isReadyToEscapeWindow, 600, "the result");
                    // Each win adds 10 rating, so the rating reads 10, 20 and then 30.
                    Assert.Equal(10 * win, PlayerData.Instance.Rating);
                    // The LeagueUp popup must appear on the third win only. Its text names the
                    // Iron League, and its Close method must succeed before OK is clicked.
                    Assert.Equal(win == 3, game.Tree("PopupManager").Contains("LeagueUp(Clone)"));
                    if (win == 3)
                    {
                        Assert.Contains("LeagueText  Text \"Iron League\"", game.Tree("LeagueUp(Clone)"));
                        Assert.Equal("", game.Run("call LeagueUp(Clone) LeagueUp.Close"));
                    }
                    game.Run("click BattleResultPopup/OkButton");
                    game.WaitFor(() => Scene == "PlayerMenu" && TestGame.Find("YardUI/BottomNav/BattleButton") != null, 30, "the yard");
                }

                game.Run("wait 1");
                // The Social button opens the leaderboard. The wait keys on a cloned league
                // header, because the rows are built after the screen opens.
                Assert.Equal("", game.Run("click PlayerMenu/MainMenu/SocialButton"));
                game.WaitFor(() => TestGame.Find("Leaderboard/PlayerList/LeagueTemplate(Clone)") != null, 10, "the leaderboard");
                // Only active children of PlayerList are treated as rows.
                var rows = TestGame.Find("Leaderboard/PlayerList").transform.Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeSelf).ToList();
                // The player's row is the LeaderboardItem whose name is "default", the playerName
                // that PlayerWithShip uploads. Single fails if the row is missing or appears
                // twice.
                var mine = rows.Single(r => r.GetComponent<LeaderboardItem>() != null && r.transform.Find("NameText").GetComponent<Text>().text == "default");
                // The row shows rating 30 after three wins and rank 1.
                Assert.Equal("30", mine.transform.Find("RatingText").GetComponent<Text>().text);
                Assert.Equal("1", mine.transform.Find("RankText").GetComponent<Text>().text);
                // The row follows the Iron League's header.
                var header = rows.Take(rows.IndexOf(mine)).Last(r => r.name == "LeagueTemplate(Clone)");
                Assert.StartsWith("Iron League", header.transform.Find("Text").GetComponent<Text>().text);
            }
        }

        [Fact]
        public void TheFfaReplaysTheServersResultAndAddsItsRewards()
        {
            using (var game = PlayerWithShip(Frigate))
            {
                // Hard currency and XP are snapshotted before the FFA, to be compared with the
                // server's reward numbers.
                var before = (hard: PlayerData.Instance.HardCurrency, xp: PlayerData.Instance.PlayerExperience);
                game.Run("click PlayerMenu/MainMenu/FFAButton");
                game.Run("click FFATab/FightButton");
                // The rewards button becoming interactable marks the end of the replay, with up to
                // 120 seconds allowed.
                game.WaitFor(() => TestGame.Find("FFABattle/RewardsButton").GetComponent<Button>().IsInteractable(), 120, "the replay's end");
                // The server's FfaBattleResultData holds the replay, with 5 entries here, and the
                // hard and XP rewards checked below.
                var result = BehaviourSingleton<ServerManager>.Instance.FfaBattleResultData;
                Assert.Equal(5, result.replay.Count);
                Assert.Contains("Challenger 1 fleet", game.Tree("FFABattle"));
                // The shipyard button stays disabled during the FFA replay and must be enabled
                // again once the rewards are taken.
                Assert.False(TestGame.Find("PlayerMenu/MainMenu/ShipyardButton").GetComponent<Button>().IsInteractable());

                game.Run("click FFABattle/RewardsButton");
                game.Run("wait 5");
                // After the rewards button, hard currency and XP rise by exactly the server's
                // hardReward and xpReward, and HardRewardText shows hardReward.
                Assert.Equal(before.hard + result.hardReward, PlayerData.Instance.HardCurrency);
                Assert.Equal(before.xp + result.xpReward, PlayerData.Instance.PlayerExperience);
                Assert.Equal(result.hardReward.ToString(), Label("FFABattle/HardRewardText"));
                Assert.True(TestGame.Find("PlayerMenu/MainMenu/ShipyardButton").GetComponent<Button>().IsInteractable());
            }
        }

        // ---------------- rules ----------------

        [Fact]
        public void ARerollNeedsItsPriceInHardCurrency()
        {
            // Lowering the profile's hard currency by 98 leaves 2, which is below the reroll price
            // of 5.
            using (var game = PlayerWithShip(Frigate, hard: -98))
            {
                game.Run("click YardUI/BottomNav/BattleButton");
                WaitForOpponent(game);
                Assert.Equal(2, PlayerData.Instance.HardCurrency);
                // The reroll button is not interactable, a click on it reports "nothing handled",
                // and the opponent stays the Pirate Scout.
                Assert.Contains("RerollButton  Button (not interactable)", game.Tree("Reroll"));
                Assert.Contains("nothing handled", game.Run("click Reroll/RerollButton"));
                Assert.Equal("Pirate Scout", Label("Reroll/EnemyNameText"));
            }
        }

        [Fact]
        public void ArmourLasersAndSuddenDeathSetTheDamageAModuleTakes()
        {
            using (var game = PlayerWithShip(Frigate))
            {
                // PausedBattleAt returns the player's ship and its first Armor1x1, which starts at
                // 100 health.
                var (ship, armour) = PausedBattleAt(game, "Armor1x1");
                var at = armour.cell.GridPosition;
                Assert.Equal(100f, armour.health);

                ship.DealDamageAt(5, at, false);                // 5 less armour 3
                Assert.Equal(98f, armour.health, 3);
                ship.DealDamageAt(2, at, false);                // below the armour: nothing
                Assert.Equal(98f, armour.health, 3);
                ship.DealDamageAt(10, at, true, 6);             // a beam of 6 a second keeps (6 - 3) / 6 of it
                Assert.Equal(93f, armour.health, 3);
                ship.DealDamageAt(10, at, true, 6, true);       // a laser keeps the module's reflect share, 0.3
                Assert.Equal(90f, armour.health, 3);
                ship.DealDamageAt(10, new IntVector2(1, 1), true, 6, true); // all of it on the reactor, 1
                Assert.Equal(20f, ship.GetCell(new IntVector2(1, 1)).GetModule().health, 3);
                ship.DealDamageAt(5, new IntVector2(2, 1), false); // an empty cell
                Assert.Equal(90f, armour.health, 3);

                var battle = BehaviourSingleton<BattleManager>.Instance;
                // The damage multiplier is 1 before sudden death.
                Assert.Equal(1f, battle.DamageMultiplier);
                // Sudden death: after suddenStartTimer (60 s), 0.1 more every second.
                game.WaitFor(() => battle.BattleDuration >= 70f, 120, "ten seconds of sudden death");
                // At 70 seconds, ten seconds of sudden death give 1 + 10 × 0.1 = 2, checked to one
                // decimal place.
                Assert.Equal(2f, battle.DamageMultiplier, 1);
                // The multiplier is read back at this moment, so the expected damage follows it
                // exactly: 5 × multiplier − 3 armour. With a multiplier of 2 that is 10 − 3 = 7,
                // taking the armour from 90 to 83.
                var multiplier = battle.DamageMultiplier;
                ship.DealDamageAt(5, at, false);
                Assert.Equal(90f - (5 * multiplier - 3), armour.health, 3);
            }
        }

        [Fact]
        public void AModuleExplosionHitsEachNeighbourOnceAMineHitsTheHullThatSetsItOffAndAShieldAbsorbsUntilItsRegenerationRunsOut()
        {
            using (var game = PlayerWithShip(Frigate))
            {
                // The player's Reactor1x1 at (1,1) is taken from a paused practice battle.
                var (ship, reactor) = PausedBattleAt(game, "Reactor1x1");
                var hits = new List<(string name, float damage)>();
                // Records the module name and damage of each ModuleDamagedEvent. The same delegate
                // is attached again for the mine below.
                EventManager.EventDelegate<ModuleDamagedEvent> onDamaged = e => hits.Add((e.module.moduleName, e.damage));
                EventManager.Attach(onDamaged);
                // Dealing 1000 damage straight to the reactor is recorded in full for it and then
                // sets off its explosion.
                ship.DealDamageToModule(reactor, 1000);
                EventManager.Detach(onDamaged);
                // The reactor at (1,1) blows up with 15 damage in radius 1: the engine at (1,0), the armour at (0,1)
                // (armour 3) and the 2x2 reactor at (1,2), which has two cells in reach but is hit once.
                Assert.Equal(new[] { ("Armor1x1", 12f), ("Engine1x1", 15f), ("Reactor1x1", 1000f), ("Reactor2x2", 15f) },
                    hits.OrderBy(h => h.name));

                // A mine 1.8 beside the enemy Scout's hull, where its cells are empty: the hull sets it off, and it
                // explodes on the first module on its way to the centre, the cannon at (1,2).
                BehaviourSingleton<BattleManager>.Instance.ContinueBattle();
                var enemy = Ships.Single(s => s.Side == BattleManager.EnemySide);
                // The mine is spawned from ProjectileCache, using the prefab held by the player's
                // MineLauncher.
                var mine = (ShipBuilding.Projectiles.Mine)NonPersistentSingleton<ProjectileCache>.Instance.Spawn(
                    Field<ShipBuilding.Projectiles.Mine>(ship.GetComponentInChildren<MineLauncher>(), "m_minePrefab"));
                mine.SetSide(BattleManager.FriendSide);
                (mine.aliveTime, mine.damage, mine.explosionRadius) = (20f, 25f, 2f);
                // The mine is placed 3.3 units along the enemy's right axis from its centre.
                mine.transform.position = enemy.transform.position + enemy.transform.right * 3.3f;
                hits.Clear();
                EventManager.Attach(onDamaged);
                // One step of the world lets the mine touch the hull and explode.
                World.Run(1);
                EventManager.Detach(onDamaged);
                // The mine is deactivated after exploding, and the enemy's Ballistic1x1 takes the
                // full 25.
                Assert.False(mine.gameObject.activeSelf);
                Assert.Contains(("Ballistic1x1", 25f), hits);
                // The battle is paused again so the shield can be driven by hand.
                BehaviourSingleton<BattleManager>.Instance.PauseBattle();

                // The player's shield, whose CircleCollider2D bubble stays enabled while the
                // shield holds.
                var shield = UnityEngine.Object.FindObjectsOfType<EnergyShield>().Single(s => s.side == BattleManager.FriendSide);
                var bubble = shield.GetComponent<CircleCollider2D>();
                Assert.True(bubble.enabled);
                shield.TakeDamage(50);                          // strength 60
                Assert.True(bubble.enabled);
                shield.TakeDamage(20);
                Assert.False(bubble.enabled);
                game.Run("wait 1");                             // 10 a second back, from a budget of 120
                Assert.True(bubble.enabled);
                game.Run("wait 6");                             // full again: 60 of the budget used
                shield.TakeDamage(100);
                game.Run("wait 7");                             // full again: the budget is used up
                Assert.True(bubble.enabled);
                // Once the regeneration budget is spent, 100 damage drops the shield and it is
                // still down three seconds later.
                shield.TakeDamage(100);
                game.Run("wait 3");
                Assert.False(bubble.enabled);
            }
        }

        [Fact]
        public void APiercingShotHitsEachModuleOnItsLineWithWhatTheArmourAndDropOffLeave()
        {
            using (var game = PlayerWithShip(PiercingScout))
            {
                game.Run("click YardUI/BottomNav/BattleButton");
                WaitForOpponent(game);
                // Normal speed, so single shots can be told apart by frame.
                Fight(game, false);
                var battle = BehaviourSingleton<BattleManager>.Instance;
                // The hits of one shot come in one frame (the scout has one gun).
                var shots = new Dictionary<int, List<(Module module, float damage)>>();
                EventManager.EventDelegate<ModuleDamagedEvent> onDamaged = e =>
                {
                    // Only damage to enemy modules counts, and only while the battle's
                    // _killingBlowName is Piercing1x2, so hits from any other source are left out.
                    if (e.module.side != BattleManager.EnemySide || Field<string>(battle, "_killingBlowName") != "Piercing1x2")
                        return;
                    // Hits are grouped by Time.frameCount, since all hits of one shot land in one
                    // frame.
                    if (!shots.ContainsKey(Time.frameCount))
                        shots[Time.frameCount] = new List<(Module, float)>();
                    shots[Time.frameCount].Add((e.module, e.damage));
                };
                EventManager.Attach(onDamaged);
                // The wait ends once some shot has passed through at least two modules.
                game.WaitFor(() => shots.Values.Any(s => s.Count >= 2), 60, "a shot through two modules");
                EventManager.Detach(onDamaged);

                foreach (var shot in shots.Values)
                {
                    // The first module takes 20 less its armour. Each later one takes 0.6 of the
                    // previous hit less its own armour, never below 0. For example, 20 on armour 0
                    // gives 20, then 12 − 3 = 9 on armour 3, then 5.4 on armour 0.
                    Assert.Equal(20f - shot[0].module.armor, shot[0].damage, 3);
                    for (var i = 1; i < shot.Count; i++)
                        Assert.Equal(Math.Max(0f, shot[i - 1].damage * 0.6f - shot[i].module.armor), shot[i].damage, 3);
                }
            }
        }

        [Fact]
        public void APiercingShotThatArmourStopsLeavesTheScrapBehindItAsItWas()
        {
            using (var game = PlayerWithShip(PiercingScout))
            {
                game.Run("click YardUI/BottomNav/BattleButton");
                WaitForOpponent(game);
                Fight(game, false);
                var enemy = Ships.Single(s => s.Side == BattleManager.EnemySide);
                // Armour 100 on every enemy module means no piercing shot gets past the first
                // module it hits.
                foreach (var module in enemy.GetComponentsInChildren<Module>())
                    module.armor = 100;
                var gun = Ships.Single(s => s.Side == BattleManager.FriendSide).GetComponentInChildren<PiercingBallistic>();
                var cache = NonPersistentSingleton<ProjectileCache>.Instance;
                // The cache's first Scrap in m_poolList serves as the prefab for a fresh piece of
                // junk.
                var scrap = (Scrap)cache.Spawn(Field<List<ShipBuilding.Projectiles.Projectile>>(cache, "m_poolList").OfType<Scrap>().First());
                // The junk is set to the enemy's side and layer, with 30 hit points, a lifetime of
                // 100 and a scale of 6.
                scrap.SetSide(BattleManager.EnemySide);
                scrap.SetLayer(BattleManager.EnemySide);
                scrap.SetHp(30);
                scrap.SetLifeTime(100);
                scrap.transform.localScale = Vector3.one * 6;
                var hp = new List<float>();
                // On every poll the junk is moved back 2 units beyond the enemy centre, on the
                // line from the player's gun, and its hp is recorded. This stops after 300 polls.
                game.WaitFor(() =>
                {
                    // The junk stays on the gun's line, just behind the enemy's centre.
                    scrap.transform.position = enemy.transform.position + (enemy.transform.position - gun.transform.position).normalized * 2;
                    hp.Add(Field<float>(scrap, "m_hp"));
                    return hp.Count > 300;
                }, 30, "shots at the enemy");
                // The highest hp seen must be the 30 set above.
                Assert.Equal(30f, hp.Max());
            }
        }

        [Fact]
        public void AShotLongerThanItsStreakShowsTheStreak()
        {
            using (var game = PlayerWithShip(Frigate))
            {
                // The player's Piercing1x2 is taken from a paused practice battle for its
                // projectile prefab.
                var (ship, gun) = PausedBattleAt(game, "Piercing1x2");
                var prefab = Field<ProjectileEffect>(gun, "m_projectilePrefab");
                // The shot is spawned from the origin to (9,0,0), a 9-unit trip.
                var shot = NonPersistentSingleton<EffectManager>.Instance.SpawnProjectile(prefab, Vector3.zero, new Vector3(9, 0, 0));
                World.Run(1);
                // After one frame the shot's LineRenderer must be enabled.
                Assert.True(Field<LineRenderer>(shot, "m_lineRenderer").enabled, "a 9-unit shot shows its 6-unit streak");
            }
        }

        // ---------------- helpers ----------------

        /// <summary>
        /// A player past the tutorial (level 1 + <paramref name="levels"/>, hard currency changed by <paramref name="hard"/>)
        /// whose first slot holds <paramref name="main"/>, booted again so that the yard loads it; the offers shown at the
        /// login are closed.
        /// </summary>
        private static TestGame PlayerWithShip(string main, int levels = 5, int hard = 0)
        {
            // A fresh game is booted first so that ServerManager can upload the slot.
            var game = TestGame.Start();
            game.Boot();
            var done = false;
            // The flag is set by ShipUploadCompleteEvent, and the method waits on it for up to 30
            // seconds.
            EventManager.Attach<ShipUploadCompleteEvent>(e => done = true);
            // The slot holds the given layout as main, no support ship, and playerName "default",
            // which the leaderboard test searches for.
            var slot = new Shipyard.SlotData { main = main, support = "", playerName = "default" };
            // The slot is serialized to JSON with Newtonsoft and uploaded to slot 0.
            BehaviourSingleton<ServerManager>.Instance.UploadShip(Newtonsoft.Json.JsonConvert.SerializeObject(slot), 0, true);
            game.WaitFor(() => done, 30, "the upload");
            // The profile is edited before the second boot: level rises by levels and hardCurrency
            // by hard, both read back as int.
            game = game.RestartWithProfile(p =>
            {
                p["level"] = (int) p["level"] + levels;
                p["hardCurrency"] = (int) p["hardCurrency"] + hard;
            });
            game.Boot();
            // Popups that open at login are closed, and one second passes before the game is
            // returned.
            BehaviourSingleton<PopupManager>.Instance.CloseAllClosable();
            game.Run("wait 1");
            return game;
        }

        private static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        /// <summary>The ships of a running battle, once both have warped in.</summary>
        private static List<Ship> Ships =>
            Scene == "BattleScene" ? UnityEngine.Object.FindObjectsOfType<Ship>().Where(s => s.isInBattle || s.isGameOver).ToList() : new List<Ship>();

        /// <summary>
        /// Reads the Text component of the object found at the path.
        /// </summary>
        private static string Label(string path) => TestGame.Find(path).GetComponent<Text>().text;

        /// <summary>
        /// Walks the runtime type and each base type with DeclaredOnly, so private fields declared
        /// in base classes are found too. The first match is cast to T. If no type declares the
        /// name, MissingFieldException is thrown with the runtime type name.
        /// </summary>
        private static T Field<T>(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (f != null)
                    return (T)f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        /// <summary>
        /// Each command must return empty output, and 2 seconds pass before the next one runs.
        /// </summary>
        private static void Run(TestGame game, params string[] commands)
        {
            foreach (var command in commands)
            {
                Assert.Equal("", game.Run(command));
                game.Run("wait 2");
            }
        }

        /// <summary>
        /// Waits up to 30 seconds for the enemy name label to exist and have text, then waits 0.1
        /// seconds more.
        /// </summary>
        private static void WaitForOpponent(TestGame game)
        {
            game.WaitFor(() => TestGame.Find("Reroll/EnemyNameText") != null && Label("Reroll/EnemyNameText") != "", 30, "the opponent");
            game.Run("wait 0.1");
        }

        /// <summary>Fight, then (when <paramref name="fast"/>) the battle's time-scale button twice: five times the speed.</summary>
        private static void Fight(TestGame game, bool fast = true)
        {
            // FightButton starts the fight without waiting for the countdown. The method then
            // waits until both ships are in battle.
            game.Run("click Reroll/FightButton");
            game.WaitFor(() => Ships.Count == 2, 30, "the fight");
            if (fast)
            {
                game.Run("click BattleUI/TimeScale");
                game.Run("click BattleUI/TimeScale");
            }
        }

        /// <summary>A practice battle, paused as the tutorial pauses it, and the player's module of that name.</summary>
        private static (Ship, Module) PausedBattleAt(TestGame game, string module)
        {
            // Practice battles start straight from the yard. Once both ships are in, the battle is
            // paused and the player's first module with that name is returned.
            game.Run("click YardUI/BottomNav/PracticeButton");
            game.WaitFor(() => Ships.Count == 2, 30, "the practice fight");
            var ship = Ships.Single(s => s.Side == BattleManager.FriendSide);
            BehaviourSingleton<BattleManager>.Instance.PauseBattle();
            return (ship, ship.GetComponentsInChildren<Module>().First(m => m.moduleName == module));
        }

        /// <summary>Waits for the end of a tutorial battle and its result, then taps OK.</summary>
        private static void Finish(TestGame game)
        {
            // Waits up to 300 seconds until the result can be escaped and its OK button is
            // interactable. The battle must be a win, and after OK the method waits for a scene
            // other than BattleScene with the doors open.
            game.WaitFor(() => BattleResultPopup.isReadyToEscapeWindow
                               && TestGame.Find("BattleResultPopup/OkButton").GetComponent<Button>().IsInteractable(), 300, "the result");
            Assert.True(BehaviourSingleton<BattleManager>.Instance.PlayerWonLastMatch);
            game.Run("click BattleResultPopup/OkButton");
            game.WaitFor(() => Scene != "BattleScene" && UI.Doors.Instance.IsOpen, 30, "the menu");
            game.Run("wait 2");
        }

        /// <summary>
        /// The index-th module picker button found by Host.Commands.FindAll on that path.
        /// </summary>
        private static GameObject ModuleButton(int index) =>
            Host.Commands.FindAll("ContainerRectTransform/ModuleButtonPrefab(Clone)").ElementAt(index);

        /// <summary>
        /// Drags the module picker's button to the cell of the ship in the slot; <paramref name="up"/> moves the drop
        /// point up the ship, as a 1x2 module is held by its centre.
        /// </summary>
        private static void Place(int button, int slot, string cell, float up = 0f)
        {
            // A temporary DropPoint object sits at the cell, moved along the cell's up axis by up.
            // It is used as the drag target, destroyed afterwards, and one world step lets the
            // drop take effect.
            var target = TestGame.Find("Ships/Ship" + slot + "/" + cell).transform;
            var drop = new GameObject("DropPoint");
            drop.transform.position = target.position + target.up * up;
            Assert.True(Ui.Drag(ModuleButton(button), drop), "drag to " + cell);
            UnityEngine.Object.Destroy(drop);
            World.Run(1);
        }
    }
}

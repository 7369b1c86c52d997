using System;
using System.Collections.Generic;
using System.Linq;
using Advertisement;
using Audio;
using Data;
using EngineStub;
using Monitors;
using Operations;
using ShipBuilding;
using ShipBuilding.Modules;
using UI;
using UI.Controls;
using UI.Popup;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Utils.Localization;
using Utils.PushNotification;
using Zenject;
using static Host.UiParts;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Scene data of "LoadShipyard", the first scene: the persistent singletons (each a root that keeps itself across
    /// scene loads), the persistent UI with the doors and the Escape routing, and the boot operations, which end in the
    /// login; the login's ship load then sends the doors to PlayerMenu (or the tutorial to NamePrompt).
    /// </summary>
    public static class LoadShipyardScene
    {
        /// <summary>The shop's bundles, one shop button each (the config's "purchases").</summary>
        private static readonly string[] ShopBundles = { "bundle.hard.small", "bundle.hard.medium", "bundle.hard.large", "bundle.ship.corvette" };

        public static void Build()
        {
            new GameObject("SceneContext").AddComponent<SceneContext>();
            new GameObject("EventSystemInstantiator").AddComponent<EventSystemInstantiator>();

            new GameObject("Localizer").AddComponent<Localizer>();
            FillImageFactory();
            FillModuleDatabase();
            BuildPopupManager();
            BuildPersistentUI();
            BuildAudio();
            BuildAchievements();
            BuildFirstTimeFlow();
            BuildServerManager();
            new GameObject("AnalyticsManager").AddComponent<AnalyticsManager>();
            new GameObject("Shipyard").AddComponent<Shipyard>();
            BuildTrackers();
            new GameObject("DailyQuestMonitor").AddComponent<DailyQuestMonitor>();
            new GameObject("AdvertisingManager").AddComponent<AdvertisingManager>();
            var battleManager = new GameObject("BattleManager").AddComponent<BattleManager>();
            Set(battleManager, "_shipPrefab", ShipParts.Prefab());
            new GameObject("Biller").AddComponent<Biller>();
            BuildPushNotifications();

            // The boot: its operations run in this order, then the runner logs in.
            var boot = new GameObject("Boot");
            boot.AddComponent<LoadRemoteSettingsOperation>();
            boot.AddComponent<CheckVersionOperation>();
            boot.AddComponent<GameServiceInitOperation>();
            boot.AddComponent<OperationRunner>();
        }

        /// <summary>
        /// The project's sprite asset (bound by the project installer): the dialog portraits (with the tutorial's
        /// fallback) and the campaign map icons.
        /// </summary>
        private static void FillImageFactory()
        {
            var names = new[] { "TutorialHead", "captain_head", "IconSoft", "mission_small", "lock_small" };
            Set(Resources.Load<ImageFactory>("ImageFactory"), "_sprites", names.Select(n => Resources.Load<Sprite>(n)).ToArray());
        }

        /// <summary>
        /// The module asset's own prefabs: the scrap launcher, whose junk (a pooled Scrap with its sprites, count, hit
        /// points, lifetime and push) the config's stats cannot carry; the config's "modules" entry of the same name
        /// gives it the rest.
        /// </summary>
        private static void FillModuleDatabase()
        {
            var database = Resources.Load<ModuleDatabase>("ModuleDatabase");
            if (database.values.Any(m => m.name == "Scrap1x1"))
                return;
            var launcher = Placeholders.Prefab("Scrap1x1", typeof(ScrapLauncher)).GetComponent<ScrapLauncher>();
            Set(launcher, "m_junkCount", 4);
            Set(launcher, "m_scrapPrefab", Placeholders.Prefab("Scrap", typeof(Scrap)).GetComponent<Scrap>());
            Set(launcher, "m_scrapHP", 30f);
            Set(launcher, "m_scrapLifetime", 10f);
            Set(launcher, "m_scrapSpriteList", new[] { "Junk1", "Junk2", "Junk3" }.Select(n => Resources.Load<Sprite>(n)).ToList());
            Set(launcher, "m_scrapForceMin", 20);
            Set(launcher, "m_scrapForceMax", 60);
            database.values.Add(launcher);
        }

        /// <summary>
        /// The popup manager, with the prefabs that need more than blank placeholders. The premium module monitor sits
        /// on its object, so that it lives as long as the popups do.
        /// </summary>
        private static void BuildPopupManager()
        {
            var go = new GameObject("PopupManager");
            var manager = go.AddComponent<PopupManager>();

            var daily = Placeholders.Prefab("DailyActivitiesPopup", typeof(DailyActivitiesPopup));
            DailyQuestParts.Fill(daily);
            Set(manager, "m_dailyActivitiesPopupPrefab", daily.GetComponent<DailyActivitiesPopup>());

            var shop = Placeholders.Prefab("ShopPopup", typeof(ShopPopup)).GetComponent<ShopPopup>();
            var pairs = new List<ShopPopup.BundlePicPair>();
            foreach (var bundle in ShopBundles)
            {
                pairs.Add(new ShopPopup.BundlePicPair { bundle = bundle, picture = Resources.Load<Sprite>("Shop/" + bundle) });
                var button = Placeholders.Prefab("ShopButton", typeof(ShopButton));
                button.name = bundle;
                button.transform.SetParent(shop.transform, false);
            }
            Set(shop, "m_bundlePicPair", pairs);
            Set(manager, "m_shopPopupPrefab", shop);
            Set(manager, "m_socialNetworkSelectPopupPrefab", AdsParts.SocialNetworkSelectPopup());

            // The offer's reward: a real ship to render, its bonus tiles as prefabs, a camera for the ship's texture.
            var offer = Placeholders.Prefab("SpecialOfferPopup", typeof(SpecialOfferPopup)).GetComponent<SpecialOfferPopup>();
            var reward = Get<UI.Rewards.RewardPanel>(offer, "_rewardPanel");
            Set(reward, "_shipPrefab", ShipParts.Prefab());
            foreach (var (field, type) in new[] { ("_moduleBonusPanel", typeof(UI.Rewards.ModuleBonusPanel)), ("_chestBonusPanel", typeof(UI.Rewards.ChestBonusPanel)), ("_shipBonusPanel", typeof(UI.Rewards.ShipBonusPanel)) })
            {
                Object.DestroyImmediate(Get<Component>(reward, field).gameObject);
                Set(reward, field, Placeholders.Prefab(field.TrimStart('_'), type).GetComponent(type));
            }
            Get<Component>(Get<TextureRenderController>(reward, "_textureRenderControllerPrefab"), "_textureRenderCamera").gameObject.AddComponent<Camera>();
            WireYesNo(offer);
            Set(manager, "m_specialOfferPopupPrefab", offer);

            // The yes/no popups answer with their "Yes" and "No" buttons (the free gift's yes is its TakeButton), the OK
            // popup with its "Ok".
            foreach (var field in new[] { "m_yesNoPopupPrefab", "m_loginConfirmPopupPrefab", "m_notEnoughSoftPopupPrefab", "m_referredShipPopupPrefab", "m_starterPackPopupPrefab", "m_freeOfferPopupPrefab" })
            {
                var type = typeof(PopupManager).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).FieldType;
                var yesNo = (YesNoPopup)Placeholders.Prefab(Placeholders.ObjectName(field), type).GetComponent(type);
                WireYesNo(yesNo, yesNo is FreeOfferPopup ? Get<Button>(yesNo, "_takeButton") : null);
                Set(manager, field, yesNo);
            }
            var ok = Placeholders.Prefab("OkPopupPrefab", typeof(GenericPopup)).GetComponent<GenericPopup>();
            PrefabButtonCall.Add(Child<Button>("Ok", ok.transform), ok, nameof(GenericPopup.OnButton));
            Set(manager, "m_okPopupPrefab", ok);
            var notEnoughHard = Placeholders.Prefab("NotEnoughHardPopupPrefab", typeof(NotEnoughHardPopup)).GetComponent<NotEnoughHardPopup>();
            PrefabButtonCall.Add(Child<Button>("Shop", notEnoughHard.transform), notEnoughHard, nameof(NotEnoughHardPopup.CloseAndShowShop));
            PrefabButtonCall.Add(Child<Button>("Close", notEnoughHard.transform), notEnoughHard, nameof(Popup.Close));
            Set(manager, "m_notEnoughHardPopupPrefab", notEnoughHard);

            // A bundle's module icon names the module's modification.
            var purchase = Placeholders.Prefab("PurchasePopup", typeof(PurchasePopup)).GetComponent<PurchasePopup>();
            var label = Get<UI.Labels.ModuleModificationLabel>(Get<UI.Icons.ModuleIcon>(purchase, "_modulePrefab"), "_modificationName");
            Set(label, "_modificationName", Child<Text>("ModificationName", label.transform));
            Set(manager, "m_purchasePopupPrefab", purchase);
            Set(manager, "m_moduleInfoPopupPrefab", ShipyardParts.ModuleInfoPopupPrefab());
            Set(manager, "m_tradeShipPopupPrefab", ShipyardParts.TradeShipPopupPrefab());
            Set(manager, "m_needToRepairPopupPrefab", ShipyardParts.NeedToRepairPopupPrefab());

            // The gain popups stay up for a few seconds, then close themselves.
            var hardGain = Placeholders.Prefab("HardGainPopup", typeof(HardCurrencyGainPopup)).GetComponent<HardCurrencyGainPopup>();
            Set(hardGain, "m_timer", 3f);
            Set(manager, "m_hardGainPopupPrefab", hardGain);
            var dailyReward = Placeholders.Prefab("DailyRewardPopup", typeof(DailyRewardPopup)).GetComponent<DailyRewardPopup>();
            Set(dailyReward, "m_timer", 3f);
            Set(manager, "m_dailyRewardPopupPrefab", dailyReward);

            // The trial ship's price and buy button belong to the part shown from the trial's level.
            var tryShip = Placeholders.Prefab("TryShipPopup", typeof(TryShipPopup)).GetComponent<TryShipPopup>();
            Get<Button>(tryShip, "_buyButton").transform.SetParent(Get<GameObject>(tryShip, "_buyPart").transform, false);
            Get<Text>(tryShip, "_cost").transform.SetParent(Get<GameObject>(tryShip, "_buyPart").transform, false);
            Set(manager, "m_tryShipPopupPrefab", tryShip);

            var premium = go.AddComponent<PremiumModuleMonitor>();
            Set(premium, "_popup", BlackMarketScene.PremiumModulePopupPrefab());
        }

        /// <summary>A yes/no popup's "Yes" (or the given button) and "No", wired to OnYesButton and OnNoButton.</summary>
        private static void WireYesNo(YesNoPopup popup, Button yes = null)
        {
            PrefabButtonCall.Add(yes ?? Child<Button>("Yes", popup.transform), popup, nameof(YesNoPopup.OnYesButton));
            PrefabButtonCall.Add(Child<Button>("No", popup.transform), popup, nameof(YesNoPopup.OnNoButton));
        }

        /// <summary>
        /// The persistent canvas; its dynamic components (the doors and the Escape routing) are made at its Awake, so that
        /// the doors wake as a root and keep themselves.
        /// </summary>
        private static void BuildPersistentUI()
        {
            var go = new GameObject("PersistentUI");
            go.AddComponent<Canvas>();
            var persistent = go.AddComponent<PersistentUI>();

            var doors = Placeholders.Prefab("Doors", typeof(Doors)).GetComponent<Doors>();
            Set(doors, "m_tips", new List<string> { "%LOADING_TIP_1%", "%LOADING_TIP_2%", "%LOADING_TIP_3%" });
            // The door clips' events reach the animator's object, which forwards them to the doors.
            Get<Animator>(doors, "m_animator").gameObject.AddComponent<DoorAnimatorCallback>();

            var back = Placeholders.Prefab("BackButtonController", typeof(BackButtonController));
            Set(persistent, "_dinamicComponents", new[] { doors.gameObject, back });
        }

        /// <summary>
        /// One mixer group per channel, in the channels' order, and a clip for each kind of music.
        /// </summary>
        private static void BuildAudio()
        {
            var audio = new GameObject("AudioManager").AddComponent<AudioManager>();
            var channels = Enum.GetValues(typeof(AudioManager.Channel)).Cast<AudioManager.Channel>().ToList();
            Set(audio, "m_mixerChannels", channels);
            Set(audio, "m_mixerGroups", channels.Select(c => new AudioMixerGroup { name = c.ToString() }).ToList());
            Set(audio, "m_musicMenu", new List<AudioClip> { new AudioClip { name = "MenuMusic" } });
            Set(audio, "m_musicBattle", new List<AudioClip> { new AudioClip { name = "BattleMusic" } });
            Set(audio, "m_musicVictory", new List<AudioClip> { new AudioClip { name = "VictoryMusic" } });
            Set(audio, "m_musicDefeat", new List<AudioClip> { new AudioClip { name = "DefeatMusic" } });

            new GameObject("UIAudio").AddComponent<UIAudio>();
        }

        /// <summary>
        /// The achievements, with the toast an unlocked league shows (its clip's event DestroyThis reaches the animator's
        /// object, so the animator sits on the toast itself).
        /// </summary>
        private static void BuildAchievements()
        {
            var achievements = new GameObject("Achievements").AddComponent<Achievements>();
            var toast = Placeholders.Prefab("AchievementPopup", typeof(AchievementPopup));
            toast.AddComponent<Animator>().entryState = "AchievementShow";
            Set(achievements, "m_achievementPopupPrefab", toast.GetComponent<AchievementPopup>());
        }

        /// <summary>
        /// The tutorial: its six dialog prefabs and the fixed enemies of its three battles.
        /// </summary>
        private static void BuildFirstTimeFlow()
        {
            var flow = new GameObject("FirstTimeFlow").AddComponent<FirstTimeFlow>();
            Set(flow, "m_popupPrefab", TutorialPopupPrefab("TutorialPopup"));
            Set(flow, "m_topPopupPrefab", TutorialPopupPrefab("TutorialPopupTop"));
            Set(flow, "m_bottomPopupPrefab", TutorialPopupPrefab("TutorialPopupBottom"));
            Set(flow, "m_middlePopupPrefab", TutorialPopupPrefab("TutorialPopupMiddle"));
            Set(flow, "m_cigarPopupPrefab", TutorialPopupPrefab("TutorialPopupCigar"));
            Set(flow, "m_cigar2PopupPrefab", TutorialPopupPrefab("TutorialPopupCigar2"));
            Set(flow, "m_enemyShips", new[] { 1, 2, 3 }.Select(i => Resources.Load<TextAsset>("TutorialEnemies/Battle" + i)).ToArray());
        }

        /// <summary>
        /// The server manager; the daily quest popup's experience counter gets a level-up popup with its "LevelNumber".
        /// </summary>
        private static void BuildServerManager()
        {
            var server = new GameObject("ServerManager").AddComponent<ServerManager>();
            var daily = Placeholders.Prefab("DailyCompletePopup", typeof(DailyCompletePopup)).GetComponent<DailyCompletePopup>();
            Set(Get<ExperienceCounter>(daily, "m_experienceCounter"), "m_levelUpPopup", BattleScene.LevelUpPopupPrefab());
            Set(server, "m_dailyCompletePopupPrefab", daily);
        }

        /// <summary>
        /// The analytics trackers: TrackerManager finds them among its children at its Start.
        /// </summary>
        private static void BuildTrackers()
        {
            var go = new GameObject("TrackerManager");
            go.AddComponent<TrackPermissions>();
            go.AddComponent<TrackerManager>();
            Child<AmplitudeTracker>("AmplitudeTracker", go.transform);
            Child<AppsFlyerTracker>("AppsFlyerTracker", go.transform);
            Child<FBTracker>("FBTracker", go.transform);
            Child<MATTracker>("MATTracker", go.transform);
        }

        /// <summary>
        /// The reminders scheduled while the game is paused, each with its id and texts.
        /// </summary>
        private static void BuildPushNotifications()
        {
            var go = new GameObject("PushNotificationController");
            var notifications = new List<PushNotificationBase>();

            var levelUp = go.AddComponent<LevelUpNotification>();
            Set(levelUp, "_message", "Your fleet is waiting: a new rank is close.");
            Set(levelUp, "_actionName", "Play");
            Set(levelUp, "_level", 5);
            Set(levelUp, "_time", 3600);
            notifications.Add(levelUp);

            var shipReady = go.AddComponent<ShipReadyNotification>();
            Set(shipReady, "shipReadyText", "%PLAYER%, your ship is repaired and ready for battle.");
            Set(shipReady, "actionReadyText", "Battle");
            notifications.Add(shipReady);

            var comeback = go.AddComponent<UserComebackPushNotification>();
            Set(comeback, "_timers", new[] { 86400, 259200, 604800 }
                .Select(t => new TimeStringActionData { TimeData = t, TextStringId = "Commander, your fleet needs you.", ActionNameStringId = "Play" })
                .ToList());
            notifications.Add(comeback);

            notifications.Add(go.AddComponent<SpecialOfferChestRestoredNotification>());
            notifications.Add(go.AddComponent<SpecialOfferWillBeExpiredNotification>());
            notifications.Add(go.AddComponent<StarterPackChestRestoredNotification>());
            notifications.Add(go.AddComponent<StarterPackWillBeExpiredNotification>());

            var ffa = go.AddComponent<FFANotification>();
            Set(ffa, "ffaReadyText", "The fleet arena is open again.");
            Set(ffa, "actionReadyText", "Fight");
            notifications.Add(ffa);

            for (var i = 0; i < notifications.Count; i++)
            {
                notifications[i].Enabled = true;
                Set(notifications[i], "id", (i + 1) * 100);
            }

            // Added last: its Awake collects the notifiers of its object.
            go.AddComponent<PushNotificationController>();
        }
    }
}

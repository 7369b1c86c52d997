using System.Collections.Generic;
using Campaigns.UI;
using EngineStub;
using Installers;
using Monitors;
using Purchases;
using UI;
using UI.BlackMarket;
using UI.Buttons;
using UI.Controls;
using UI.Icons;
using UI.Popup;
using UI.SpecialOffers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using static Host.UiParts;

namespace Host
{
    /// <summary>
    /// Scene data of "PlayerMenu", the main screen: the menu bar (one button per tab) over the tabs (shipyard, tech tree,
    /// fleet arena, social, campaigns, profile, options; only the shipyard's is active at first), the tutorial's
    /// highlighter, the offer monitors and the doors' opener. PlayerMenuInstaller binds the menu and the shipyard UI.
    /// </summary>
    public static class PlayerMenuScene
    {
        public static void Build()
        {
            var contextObject = new GameObject("SceneContext");
            var context = contextObject.AddComponent<SceneContext>();
            var installer = contextObject.AddComponent<PlayerMenuInstaller>();
            context.Installers.Add(installer);

            var root = new GameObject("PlayerMenu");
            root.AddComponent<Canvas>();
            var menu = root.AddComponent<PlayerMenu>();

            var mainMenu = Child<CanvasGroup>("MainMenu", root.transform);
            var buttons = new List<Button>();
            Button shipyardButton = null, techButton = null;
            foreach (var tab in new[]
            {
                PlayerMenuTabType.Shipyard, PlayerMenuTabType.Tech, PlayerMenuTabType.FFA, PlayerMenuTabType.Social,
                PlayerMenuTabType.Campaign, PlayerMenuTabType.Profile, PlayerMenuTabType.Options,
            })
            {
                var tabButton = Child<PlayerMenuTabButton>(tab + "Button", mainMenu.transform);
                Set(tabButton, "_tabs", tab);
                var button = tabButton.GetComponent<Button>();
                buttons.Add(button);
                if (tab == PlayerMenuTabType.Shipyard) shipyardButton = button;
                if (tab == PlayerMenuTabType.Tech) techButton = button;
            }
            Set(menu, "_mainMenu", mainMenu);
            Set(menu, "_menuButtons", buttons);
            Set(menu, "_shipyardButton", shipyardButton);
            Set(menu, "_techButton", techButton);

            var tabs = Child("Tabs", root.transform).transform;
            var shipyardUi = BuildShipyardTab(Tab(PlayerMenuTabType.Shipyard, tabs));
            Set(Child<BlackMarketPanel>("BlackMarket", Tab(PlayerMenuTabType.Tech, tabs)), "_itemPanelPrefab", BlackMarketScene.ItemPrefab());
            BuildFfaTab(Tab(PlayerMenuTabType.FFA, tabs), menu);
            BuildSocialTab(Tab(PlayerMenuTabType.Social, tabs));
            CampaignParts.Fill(Child<CampaignsMenu>("Campaigns", Tab(PlayerMenuTabType.Campaign, tabs)));
            var profileTab = Tab(PlayerMenuTabType.Profile, tabs);
            Child<ProfileFormExt>("Profile", profileTab);
            AchievementParts.Build(profileTab);
            BuildOptions(Tab(PlayerMenuTabType.Options, tabs));

            Set(installer, "_playerMenu", menu);
            Set(installer, "_shipyardUi", shipyardUi);

            new GameObject("FTFHighlighter").AddComponent<FTFHighlighter>();

            var monitors = new GameObject("Monitors");
            monitors.AddComponent<PurchasesMonitor>();
            monitors.AddComponent<ChestsMonitor>();
            monitors.AddComponent<FreeBundleMonitor>();
            monitors.AddComponent<FriendsClaimMonitor>();
            monitors.AddComponent<ShipTrialMonitor>();
            monitors.AddComponent<SpecialOffersMonitor>();

            new GameObject("DoorOpener").AddComponent<DoorOpener>();
        }

        /// <summary>
        /// A tab's root; the shipyard's (the menu's default) is the only one active at first.
        /// </summary>
        private static Transform Tab(PlayerMenuTabType type, Transform tabs)
        {
            var tab = Child<PlayerMenuTab>(type + "Tab", tabs);
            Set(tab, "_type", type);
            tab.gameObject.SetActive(type == PlayerMenuTabType.Shipyard);
            return tab.transform;
        }

        /// <summary>
        /// The shipyard and the buttons around it: offers, daily quests, news, campaigns and the black market.
        /// </summary>
        private static ShipyardUI BuildShipyardTab(Transform tab)
        {
            var shipyardUi = ShipyardParts.Build(tab);

            var side = Child("Buttons", tab).transform;
            Button<SpecialOfferButton>("SpecialOfferButton", side);
            // The older screen of the same offers (the starter packs); it opens the older popup.
            Button<StarterPackButton>("StarterPackButton", side);
            Button<TryShipButton>("TryShipButton", side);
            Button<FreeBundleButton>("FreeBundleButton", side);
            Button<FreeOfferButton>("FreeOfferButton", side);
            Button<ReferredShipTakeButton>("ReferredShipTakeButton", side);
            Button<PurchasedChestButton>("PurchasedChestButton", side);
            Button<FreeOfferChestButton>("FreeOfferChestButton", side);
            Child<FreeBundleAvailableIcon>("FreeBundleAvailableIcon", side);
            Child<FriendsClaimAvailableIcon>("FriendsClaimAvailableIcon", side);
            Button<CancelTrialButton>("CancelTrialButton", side);
            Button<ShowButtonDailyQuest>("DailyQuestButton", side);
            Button<ShowButtonNews>("NewsButton", side);
            Button<ShowCampaignsButton>("CampaignsButton", side);
            var blackMarket = Button<BlackMarketButton>("BlackMarketButton", side);
            var unavailable = Child("UnavailableGraphic", blackMarket.transform);
            Set(blackMarket, "_unavailableGraphic", unavailable);
            Set(blackMarket, "_unavailableLabel", Child<Text>("UnavailableLabel", unavailable.transform));
            blackMarket.GetComponent<Button>().onClick.AddListener(blackMarket.GoToBlackMarket);
            AdsParts.AddOfferWallButton(side);
            return shipyardUi;
        }

        /// <summary>
        /// The fleet arena: its fight button and its window (PlayerMenu.GoToFFA shows the replay).
        /// </summary>
        private static void BuildFfaTab(Transform tab, PlayerMenu menu)
        {
            Button<GoToFfaButton>("FightButton", tab);
            Set(menu, "_ffaBattle", FfaParts.Build(tab));
        }

        /// <summary>
        /// The social tab's pages: the leaderboard (first) and the friends.
        /// </summary>
        private static void BuildSocialTab(Transform tab)
        {
            var navigation = tab.gameObject.AddComponent<SocialNavigation>();
            var leaderboard = LeaderboardParts.Build(tab).gameObject;
            var friends = Child("Friends", tab);
            friends.SetActive(false);
            Set(navigation, "m_friends", friends);
            Set(navigation, "m_pages", new[] { leaderboard, friends });
        }

        /// <summary>
        /// The options: the three toggles and the four buttons the screen wires to its methods, the credits popup and a
        /// logo per games-service platform.
        /// </summary>
        private static void BuildOptions(Transform tab)
        {
            var options = tab.gameObject.AddComponent<Options>();

            var sound = Child<Toggle>("SoundToggle", tab);
            sound.onValueChanged.AddListener(on => options.ToggleSound());
            Set(options, "m_soundToggle", sound);
            var expert = Child<Toggle>("ExpertToggle", tab);
            expert.onValueChanged.AddListener(on => options.ToggleExpertModuleView());
            Set(options, "m_expertToggle", expert);
            var recording = Child<Toggle>("RecordingToggle", tab);
            recording.onValueChanged.AddListener(on => options.ToggleRecordingEnabled());
            Set(options, "m_recordingToggle", recording);

            Child<Button>("CreditsButton", tab).onClick.AddListener(options.ShowCredits);
            Child<Button>("SocialNetworkButton", tab).onClick.AddListener(options.ConnectToSocialNetwork);
            Child<Button>("GamesServiceButton", tab).onClick.AddListener(options.ConnectToGamesService);
            Child<Button>("LanguageButton", tab).onClick.AddListener(options.SwitchLanguage);
            AdsParts.AddLinks(tab);

            var credits = Placeholders.Prefab("CreditsPopup", typeof(Credits)).GetComponent<Credits>();
            Child<ScrollRect>("Scroll", credits.transform);
            Set(options, "m_creditsPopup", credits);
            Set(options, "m_gamesServiceLogos", new[]
            {
                Resources.Load<Sprite>("GamesService/GooglePlayGames"), Resources.Load<Sprite>("GamesService/GameCenter"),
            });
        }

        /// <summary>
        /// A button object carrying the given component, which reaches its Button in Awake.
        /// </summary>
        private static T Button<T>(string name, Transform parent) where T : Component
        {
            var go = Child(name, parent);
            go.AddComponent<Button>();
            return go.AddComponent<T>();
        }
    }
}

using System;
using System.Collections.Generic;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// The main screen: one tab shown at a time (PlayerMenuTab) under a bar of menu buttons (PlayerMenuTabButton). It
    /// tells the tutorial when the player enters the shipyard or the tech tree, and follows the tutorial's rules for the
    /// menu bar.
    /// </summary>
    public class PlayerMenu : NonPersistentSingleton<PlayerMenu>
    {
        [SerializeField]
        private PlayerMenuTabType _defaultTab = PlayerMenuTabType.Shipyard;

        /// <summary>
        /// The menu bar; not interactable while a modal window is open.
        /// </summary>
        [SerializeField]
        private CanvasGroup _mainMenu;

        [SerializeField]
        private List<Button> _menuButtons = new List<Button>();

        [SerializeField]
        private Button _shipyardButton;

        [SerializeField]
        private Button _techButton;

        /// <summary>
        /// The fleet arena's battle replay, shown by GoToFFA.
        /// </summary>
        [SerializeField]
        private FFABattle _ffaBattle;

        private static bool s_modalWindowActive;
        private static bool s_ffaWindowActive = true;

        public event Action<PlayerMenuTabType> TabChanged;

        public PlayerMenuTabType CurrentTab { get; private set; }

        public static void SetModalWindowActive(bool active)
        {
            s_modalWindowActive = active;
            if (Instance != null)
            {
                Instance.ApplyWindows();
            }
        }

        /// <summary>
        /// Off while a fleet arena battle plays: the player stays in it until its rewards are in.
        /// </summary>
        public static void SetFFAWindowActive(bool active)
        {
            s_ffaWindowActive = active;
            if (Instance != null)
            {
                Instance.ApplyWindows();
            }
        }

        private void Start()
        {
            EventManager.Attach<FirstTimeFlow.FlowLoadedEvent>(OnFlowLoaded);
            ApplyWindows();
            ApplyFlow();
            Switch(_defaultTab);
        }

        private void OnDestroy()
        {
            EventManager.Detach<FirstTimeFlow.FlowLoadedEvent>(OnFlowLoaded);
        }

        private void OnFlowLoaded(FirstTimeFlow.FlowLoadedEvent e)
        {
            ApplyFlow();
        }

        /// <summary>
        /// Opens the first tab of the set (in the order of PlayerMenuTabType).
        /// </summary>
        public void Switch(PlayerMenuTabType tabs)
        {
            PlayerMenuTabType tab = PlayerMenuTabType.None;
            foreach (PlayerMenuTabType value in Enum.GetValues(typeof(PlayerMenuTabType)))
            {
                if (value != PlayerMenuTabType.None && (tabs & value) != 0)
                {
                    tab = value;
                    break;
                }
            }

            if (tab == PlayerMenuTabType.None || tab == CurrentTab)
            {
                return;
            }

            CurrentTab = tab;
            if (TabChanged != null)
            {
                TabChanged(tab);
            }

            // The leaderboard on the social tab asks for the current list (the login's is stale after a battle);
            // Leaderboard builds it when LeaderboardLoadedEvent comes.
            if (tab == PlayerMenuTabType.Social && NonPersistentSingleton<Leaderboard>.Instance != null)
            {
                BehaviourSingleton<ServerManager>.Instance.LoadLeaderboard();
            }

            var flow = BehaviourSingleton<FirstTimeFlow>.Instance;
            if (flow == null)
            {
                return;
            }

            if (tab == PlayerMenuTabType.Shipyard && flow.data.OnEnterYard != null)
            {
                flow.data.OnEnterYard();
            }
            else if (tab == PlayerMenuTabType.Tech && flow.data.OnEnterTechTree != null)
            {
                flow.data.OnEnterTechTree();
            }
        }

        /// <summary>
        /// Back to the default tab; false when it is open already.
        /// </summary>
        public bool OnEscapeButton()
        {
            if (!s_ffaWindowActive)
            {
                return true;
            }

            if (CurrentTab == _defaultTab)
            {
                return false;
            }

            Switch(_defaultTab);
            return true;
        }

        public void GoToShipyard()
        {
            Switch(PlayerMenuTabType.Shipyard);
        }

        /// <summary>
        /// Starts a fleet arena battle: the server fights it, the replay shows its result. A refusal leaves the menu as
        /// it was.
        /// </summary>
        public void GoToFFA()
        {
            Switch(PlayerMenuTabType.FFA);
            SetFFAWindowActive(false);
            BehaviourSingleton<ServerManager>.Instance.StartFfaBattle(() =>
            {
                SetFFAWindowActive(true);
                _ffaBattle.gameObject.SetActive(false);
            });
            _ffaBattle.gameObject.SetActive(true);
        }

        public void GoToSocial()
        {
            Switch(PlayerMenuTabType.Social);
        }

        public void GoToShopFromDaily()
        {
            BehaviourSingleton<PopupManager>.Instance.ShowShop();
        }

        /// <summary>
        /// The tutorial leaves the tech tree for the shipyard: only the shipyard button can be used.
        /// </summary>
        public void OnlyShipyardInteractable()
        {
            foreach (var button in _menuButtons)
            {
                button.interactable = button == _shipyardButton;
            }
        }

        public void DisableShipyardInteractable()
        {
            _shipyardButton.interactable = false;
        }

        /// <summary>
        /// The menu bar as the tutorial's current state wants it.
        /// </summary>
        private void ApplyFlow()
        {
            var flow = BehaviourSingleton<FirstTimeFlow>.Instance;
            if (flow == null)
            {
                return;
            }

            var data = flow.data;
            _mainMenu.gameObject.SetActive(data.isMainMenuVisible);
            foreach (var button in _menuButtons)
            {
                button.interactable = data.isMainMenuInteractable || (button == _techButton && data.isTechTreeButtonInteractable);
            }
        }

        private void ApplyWindows()
        {
            _mainMenu.interactable = !s_modalWindowActive && s_ffaWindowActive;
        }
    }
}

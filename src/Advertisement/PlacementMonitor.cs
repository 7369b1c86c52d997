/*
 * Turns game signals into promo placement requests. Level changes, popups, scene changes and
 * battle results each call a matching method on the injected placement service. Subscriptions are
 * made in Start and removed in OnDestroy, so injection must have filled the fields before Start
 * runs. Level and battle placements go through a coroutine that waits frame by frame until the
 * player menu scene is active, while popup and scene placements fire at once.
 */
using System.Collections;
using Events;
using UI.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Advertisement {
    public class PlacementMonitor : MonoBehaviour {
        [Inject]
        private PlacementService _placementService;
        [Inject]
        private Data.PlayerData _playerData;
        [Inject]
        private PopupManager _popupManager;

        private string _prevScene;
        
        void Start() {
            _playerData.PlayerLevelChanged += OnPlayerLevelChanged;
            _popupManager.PopupShown += OnPopupShown;
            SceneManager.activeSceneChanged += OnActiveSceneChanged;
            EventManager.Attach<BattleEndedEvent>(OnBattleEnded);
        }
        
        void OnDestroy() {
            _playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
            _popupManager.PopupShown -= OnPopupShown;
            SceneManager.activeSceneChanged -= OnActiveSceneChanged;
            EventManager.Detach<BattleEndedEvent>(OnBattleEnded);
        }

        private void OnPlayerLevelChanged() {
            ExecuteInPlayerMenu(() => _placementService.ShowShip(_playerData.PlayerLevel));
        }

        private void OnPopupShown(IPopup popup) {
            if (popup is NotEnoughHardPopup) {
                _placementService.ShowNotEnoughHard();
            } else if (popup is NotEnoughSoftPopup) {
                _placementService.ShowNotEnoughSoft();
            }
        }

        private void OnActiveSceneChanged(Scene from, Scene to) {
            // _prevScene holds the scene being left by this change, so the black market exit
            // placement fires on the change that leaves it; it starts null, so the first change
            // after Start cannot fire it.
            if (_prevScene == SceneName.BlackMarket.ToString()) {
                _placementService.ShowBlackMarketExit();
            }

            _prevScene = to.name;
        }

        private void OnBattleEnded(BattleEndedEvent evt) {
            ExecuteInPlayerMenu(() => _placementService.ShowFiveDefeats(evt.IsVictory));
        }

        private void ExecuteInPlayerMenu(System.Action action) {
            StartCoroutine(ExecuteInPlayerMenuCoroutine(action));
        }

        private IEnumerator ExecuteInPlayerMenuCoroutine(System.Action action) {
            while (!SceneUtils.IsPlayerMenu()) {
                yield return null;
            }
            action.Invoke();
        }
    }
}

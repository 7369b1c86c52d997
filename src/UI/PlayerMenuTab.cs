/*
 * Shows its GameObject only while the player menu's tab equals its configured type, subscribing to
 * TabChanged once Zenject calls the injected Initialize.
 */
using UnityEngine;
using Zenject;

namespace UI {
    public class PlayerMenuTab : MonoBehaviour {
        [SerializeField]
        private PlayerMenuTabType _type;

        [Inject]
        private PlayerMenu _playerMenu;

        [Inject]
        private void Initialize() {
            _playerMenu.TabChanged += OnTabChanged;
        }

        private void OnDestroy() {
            if (_playerMenu != null) {
                _playerMenu.TabChanged -= OnTabChanged;
            }
        }

        private void OnTabChanged(PlayerMenuTabType tab) {
            try {
                // Unity's overloaded null check detects a destroyed object that is still
                // subscribed; the handler then unsubscribes itself, and any exception is
                // swallowed.
                if (this != null && gameObject != null) {
                    gameObject.SetActive(tab == _type);
                } else if (_playerMenu != null) {
                    _playerMenu.TabChanged -= OnTabChanged;
                }
            }
            catch {
                
            }
        }
    }
}

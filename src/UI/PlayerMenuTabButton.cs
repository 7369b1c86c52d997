/*
 * Tab button that switches the player menu to its tab set on click and mirrors selection by
 * swapping sprites and toggling extra objects. Initialize applies the current tab before
 * subscribing, so the button shows the right state from the start.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI {
    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(Image))]
    public class PlayerMenuTabButton : MonoBehaviour {
        [SerializeField, EnumFlags]
        private PlayerMenuTabType _tabs;
        [SerializeField]
        private Sprite _normal;
        [SerializeField]
        private Sprite _selected;
        [SerializeField]
        private GameObject[] _activate;
        
        [Inject]
        private PlayerMenu _playerMenu;
        
        private Image _targetImage;

        [Inject]
        private void Initialize() {
            GetComponent<Button>().onClick.AddListener(OnClick);
            _targetImage = GetComponent<Image>();
            OnTabChanged(_playerMenu.CurrentTab);
            _playerMenu.TabChanged += OnTabChanged;
        }

        private void OnDestroy() {
            _playerMenu.TabChanged -= OnTabChanged;
        }

        private void OnTabChanged(PlayerMenuTabType tab) {
            // _tabs is a flags set, so the button counts as selected when the current tab shares
            // any bit: with _tabs holding two tabs, it lights up for either.
            var selected = (tab & _tabs) != 0;
            if (_normal != null && _selected != null) {
                _targetImage.sprite = selected ? _selected : _normal;
            }
            foreach (var go in _activate) {
                go.SetActive(selected);
            }
        }

        private void OnClick() {
            _playerMenu.Switch(_tabs);
        }
    }
}

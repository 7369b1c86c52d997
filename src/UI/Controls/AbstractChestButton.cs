/*
 * Drives a button for the first non-expired chest from an injected chest service of type T. Awake
 * subscribes to the service's two events, and both handlers funnel into OnChestsDataChanged, which
 * caches the chest and its settings, shows or hides the button and sets its interactivity and idle
 * animation. Update reads those cached values each frame to show the time until the chest
 * restores. Clicking asks the service to open the chest, and a flag blocks repeated requests until
 * the open callback or the next data change clears it.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using Services;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class AbstractChestButton<T> : MonoBehaviour where T: AbstractChestsService
    {
        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private Text _timeLeft;
        [SerializeField]
        private GameObject _timePlate;

        [Inject]
        private PopupManager _popupManager;
        [Inject]
        private Settings _settings;
        [Inject]
        private T _abstractChestsService;

        private Button _button;
        /// <summary>
        /// Set on click and cleared by the open callback or by OnChestsDataChanged, so a second
        /// click before either is ignored.
        /// </summary>
        private bool _chestOnOpeningTransaction;
        private ChestData _chestData;
        private Data.StarterPack.ChestSettings _chestSettings;

        private void Awake()
        {
            _button = GetComponent<Button>();

            _abstractChestsService.ChestsAvailable += OnChestsAvailable;
            _abstractChestsService.ChestOpened += OnChestOpened;

            // Sets the initial state before any event fires; GameObject visibility is decided
            // here.
            OnChestsDataChanged();

            _button.onClick.AddListener(OpenChest);
        }

        private void OnChestOpened(string s)
        {
            OnChestsDataChanged();
        }

        private void OnChestsAvailable(List<string> list)
        {
            OnChestsDataChanged();
        }

        private void OnEnable()
        {
            var availableChests = _abstractChestsService.GetAvailableChests();

            // OnChestsDataChanged overrides this flag with the chest's restored state whenever it
            // runs after enabling.
            var idleAnimationEnabled = availableChests.Count > 0;
            _animator.SetBool("IdleAnimationEnabled", idleAnimationEnabled);
            _animator.Play("SellButtonLoop");
        }

        private void Update()
        {
            // For example, LastOpenedTime 1000, Restoration 3600 and ServerTime 4000 leave 600 to
            // format.
            var timeLeft = _chestData.LastOpenedTime + _chestSettings.Restoration - Singleton<PlayerData>.Instance.ServerTime;
            // Once the time has passed, the label keeps its last value.
            if(timeLeft < 0) return;
            
            _timeLeft.text = StringUtil.TimeToString(timeLeft);
        }

        private void OnDestroy()
        {
            _abstractChestsService.ChestsAvailable -= OnChestsAvailable;
            _abstractChestsService.ChestOpened -= OnChestOpened;
        }

        private void OnChestsDataChanged()
        {
            // A data change also ends any pending open, re-enabling clicks.
            _chestOnOpeningTransaction = false;
            var chestData = _abstractChestsService.GetNotExpiredChests().FirstOrDefault();
            bool isChestRestored = false;

            // When no chest or settings are found, the cached fields keep their earlier values, so
            // visibility below depends on the previously cached chest.
            if(chestData != null)
            {
                var chestSettings = _abstractChestsService.GetChestSettings(chestData);
                if(chestSettings != null)
                {
                    _chestSettings = chestSettings;
                    _chestData = chestData;
                    if(_chestData != null)
                        isChestRestored = _abstractChestsService.IsChestRestored(_chestData, chestSettings);
                }
            }

            // Deactivating here stops Update, but the events stay subscribed until OnDestroy.
            gameObject.SetActive(_chestData != null && !_abstractChestsService.IsChestExpired(_chestData, null));

            if(gameObject.activeSelf)
            {
                _animator.SetBool("IdleAnimationEnabled", isChestRestored);
                _animator.Play("SellButtonLoop");
            }

            _button.interactable = isChestRestored;
            _timePlate.SetActive(!isChestRestored);
        }

        private void OpenChest()
        {
            if(_chestOnOpeningTransaction) return;

            _chestOnOpeningTransaction = true;

            // Uses the cached chest's bundle; the same cached chest is passed to the popup when
            // the service invokes the callback.
            _abstractChestsService.OpenAvailableChestFromBundle(
                _chestData.BundleId,
                () =>
                {
                    _popupManager.ShowChest2OpenedPopup(_chestData);
                    _chestOnOpeningTransaction = false;
                });
        }
    }
}

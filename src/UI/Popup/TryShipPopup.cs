/*
 * Offers a ship trial with two actions: trying the ship or buying it. SetTrialSettings loads the
 * trial's settings, fills the name, message, sprite and level texts, and unlocks the try button
 * and buy section only when the player's level reaches the trial's minimum. Both buttons go
 * through one shipyard slot check that runs the chosen action directly or via the replace
 * confirmation. The _used flag blocks any further action once a try or buy has gone through.
 */
using System;
using Color = UnityEngine.Color;
using Data;
using Data.ShipTrial;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class TryShipPopup : Popup
    {
        [SerializeField]
        private Image _shipImage;
        [SerializeField]
        private Text _shipName;
        [SerializeField]
        private Text _message;
        [SerializeField]
        private Button _tryButton;
        [SerializeField]
        private Button _buyButton;

        [SerializeField]
        private GameObject _lockedPart;

        [SerializeField]
        private GameObject _unlockedPart;
        [SerializeField]
        private Text _requiredLevel;
        [SerializeField]
        private Text _cost;

        [SerializeField]
        private GameObject _buyPart;

        private ShipTrialSettings _settings;

        /// <summary>
        /// Set only after TryShip or BuyShip returns with the popup still alive; while it is true,
        /// OnReplaceCheck ignores clicks.
        /// </summary>
        private bool _used;
        [Inject]
        private Localizer _localizer;
        [Inject]
        private BlueprintDatabase _blueprintDatabase;
        [Inject]
        private ShipService _shipService;
        [Inject]
        private ShipTrialService _shipTrialService;
        [Inject]
        private PlayerData _playerData;
        [Inject]
        private Biller _biller;

        void Start()
        {
            _tryButton.onClick.AddListener(() => OnReplaceCheck(OnTry));
            _buyButton.onClick.AddListener(() => OnReplaceCheck(OnBuy));
        }


        public void SetTrialSettings(string trialId)
        {
            _settings = _shipTrialService.GetSettings(trialId);

            var shipId = _settings.ShipId;
            var bp = _blueprintDatabase.GetBlueprint(shipId);
            string localizedName = _localizer.Convert(bp.bpName);
            _shipName.text = _localizer.Convert("%SP_SHIP_REWARD%",localizedName, bp.requiredLevel);
            _message.text = _localizer.Convert("%TRY_SHIP_POPUP_MESSAGE%", _settings.Durability);
            _shipImage.sprite = ShipSpriteCache.Load("ShipGraphics/" + shipId);

            _requiredLevel.text = string.Format("{0} {1}", _localizer.Convert("%REQUIRE_LEVEL%"), _settings.MinLevel);
            var currentLevel = _playerData.PlayerLevel;
            // For example, a player at level 5 with a trial minimum of 6 sees the locked part, a
            // disabled try button and no buy section, and the price is not looked up.
            var unlocked = currentLevel >= _settings.MinLevel;
            _lockedPart.SetActive(!unlocked);
            _unlockedPart.SetActive(unlocked);
            _tryButton.interactable = unlocked;
            _buyPart.SetActive(unlocked);

            if (unlocked)
            {
                _cost.text = _biller.GetLocalizedPriceFull(_settings.Id);
            }
        }

        /// <summary>
        /// Non-replaceable and locked slots only show their popups, a replaceable slot waits for
        /// confirmation, and any other result runs the action at once. This popup closes in every
        /// case, so a confirmed replacement may run the action after the popup has closed, which is
        /// why the actions check this against null.
        /// </summary>
        private void OnReplaceCheck(Action onConfirm)
        {
            if (!_used)
            {
                var result = _shipService.CheckCurrentSlot();
                if (result == CheckSlotResult.Replaceable)
                {
                    _shipService.ShowReplacePopup(onConfirm);
                }
                else if (result == CheckSlotResult.NonReplaceable)
                {
                    _shipService.ShowNonReplaceablePopup();
                }
                else if (result == CheckSlotResult.Locked)
                {
                    _shipService.ShowLockedSlotPopup();
                }
                else
                {
                    onConfirm();
                }

                Close();
            }
        }

        private void OnTry()
        {
            if (_settings != null)
            {
                _shipTrialService.TryShip(_settings.Id);

                // Unity's overloaded equality treats a destroyed popup as null, so state and
                // buttons are only touched while the popup still exists.
                if (this != null)
                {
                    _used = true;
                    _tryButton.interactable = false;
                    _buyButton.interactable = false;
                    Close();
                }
            }
        }

        private void OnBuy()
        {
            if (_settings != null)
            {
                _shipTrialService.BuyShip(_settings.Id);
                if (this != null)
                {
                    _used = true;
                    _tryButton.interactable = false;
                    _buyButton.interactable = false;
                    Close();
                }
            }
        }
    }
}

/*
 * Shows one black-market module with its name, icon, addon descriptions, price and lock graphics,
 * and runs its purchase. Configure stores the module and the hard-cost flag and must run before
 * any buy call, since every other member reads Module. A buy either goes through a local path
 * driven by FirstTimeFlow or through the server. On the server path it shows a load popup,
 * subscribes OnTechPurchase to TechPurchaseEvent and asks ServerManager to unlock the tech.
 * OnTechPurchase copies the returned balances into PlayerData and, on success, records the unlock,
 * hides the panel and raises ModuleUnlocked.
 */
using System;
using System.Collections.Generic;
using Data;
using ShipBuilding.Modules;
using UI.Labels;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.BlackMarket
{
    public class ItemPanel : MonoBehaviour
    {
        [SerializeField] private AddonDescriptionPanel _addonDescriptionPanelPrefab;
        [SerializeField] private Transform _addonDescriptions;

        [SerializeField] private Text _moduleName;
        [SerializeField] private Image _moduleIcon;
        [SerializeField] private ModuleModificationLabel _modificationLabel;
        [SerializeField] private Text _requiredLevel;
        [SerializeField] private Text _softPrice;
        [SerializeField] private GameObject _softPriceRoot;
        [SerializeField] private Text _hardPrice;
        [SerializeField] private GameObject _hardPriceRoot;
        [SerializeField] private GameObject _lockedByLevelGraphic;
        [SerializeField] private GameObject _lockedByPreviousGraphic;
        [Inject] IInstantiator _instantiator;

        [Inject] private PlayerData _playerData;
        [Inject] private ServerManager _serverManager;
        [Inject] private PopupManager _popupManager;
        [Inject] private Localizer _localizer;

        public Module Module { get; private set; }
        public bool IsAvailableByHardCost { get; private set; }
        /// <summary>
        /// Checks the level only, e.g. player level 5 against a required level of 7 gives false.
        /// </summary>
        private bool IsAvailable => _playerData.PlayerLevel >= Module.requiredPlayerLevel;

        private const string LvlPrefix = "lvl ";

        /// <summary>
        /// Starts with an empty delegate, so raising it needs no null check when nothing is
        /// subscribed.
        /// </summary>
        public event Action ModuleUnlocked = delegate { };

        /// <summary>
        /// Pool of addon panels kept across Configure calls; entries are reused by index, and
        /// surplus ones are hidden rather than destroyed.
        /// </summary>
        List<AddonDescriptionPanel> _addonDescriptionPanels = new List<AddonDescriptionPanel>();

        public void Configure(Module module, bool isAvailableByHardCost)
        {
            IsAvailableByHardCost = isAvailableByHardCost;
            Module = module;
            UpdateDescription();
            UpdateIcon();
            UpdatePrice();
            UpdateLockState();
        }

        public void BuyItemForSoft()
        {
            Unlock();
        }

        public void BuyItemForHard()
        {
            // With 0 soft currency put in, the whole price is hard currency, and the server
            // request is flagged as hard-only.
            SpendHardOnUnlock(0);
        }

        private void Unlock()
        {
            // The full soft cost must be affordable. Otherwise the not-enough-soft popup offers to
            // cover the rest with hard currency, passing the current soft balance to
            // SpendHardOnUnlock.
            if (Singleton<PlayerData>.Instance.SoftCurrency >= Module.cost)
            {
                // With fakeStatistics set, the cost and tech are applied to FirstTimeFlow's local
                // values and broadcast as UnlockedTechsLoaded, with no server call and no
                // OnTechPurchase.
                if (BehaviourSingleton<FirstTimeFlow>.Instance.fakeStatistics)
                {
                    var data = BehaviourSingleton<FirstTimeFlow>.Instance.data;
                    BehaviourSingleton<FirstTimeFlow>.Instance.fakeSoft -= Module.cost;
                    BehaviourSingleton<FirstTimeFlow>.Instance.fakeTechs.Add(Module.name);
                    data.OnTechUnlock.Invoke();
                    EventManager.Send(new UnlockedTechsLoaded
                    {
                        UnlockList = BehaviourSingleton<FirstTimeFlow>.Instance.fakeTechs
                    });
                }
                else
                {
                    _popupManager.ShowLoadPopup();
                    BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("TechPurchase", 0, Module.cost, Module.name);
                    // Subscribed before the request so the response event is caught;
                    // OnTechPurchase detaches itself once it runs.
                    EventManager.Attach<TechPurchaseEvent>(OnTechPurchase);
                    _serverManager.UnlockTech(Module.name, false);
                }
            }
            else
            {
                _popupManager.ShowNotEnoughSoft(_playerData.SoftCurrency, Module.GetHardCost(_playerData.SoftCurrency),
                                                () => SpendHardOnUnlock(_playerData.SoftCurrency));
            }
        }

        private void SpendHardOnUnlock(int softCurrency)
        {
            // The hard price depends on how much soft currency is put toward it.
            int cost = Module.GetHardCost(softCurrency);
            int currency = softCurrency;
            if (_playerData.HardCurrency >= cost)
            {
                _popupManager.ShowLoadPopup();
                BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyUse("TechPurchase", cost, currency, Module.name);
                EventManager.Attach<TechPurchaseEvent>(OnTechPurchase);
                // The flag is true only for the all-hard purchase from BuyItemForHard; a mixed
                // payment from the not-enough-soft popup passes false.
                _serverManager.UnlockTech(Module.name, softCurrency == 0);
            }
            else
            {
                _popupManager.ShowNotEnoughHard();
            }
        }

        private void OnTechPurchase(TechPurchaseEvent e)
        {
            _popupManager.HideLoadPopup();
            EventManager.Detach<TechPurchaseEvent>(OnTechPurchase);
            // The payment kind is inferred from the response and must be read before SoftCurrency
            // is overwritten. For example, a soft balance of 500 before and a NewSoftValue of 500
            // counts as a hard unlock.
            bool hardPayment = _playerData.SoftCurrency == e.NewSoftValue;
            // Balances are taken from the response on failure as well as on success.
            _playerData.SoftCurrency = e.NewSoftValue;
            _playerData.HardCurrency = e.NewHardValue;
            if (e.Success)
            {
                BehaviourSingleton<TrackerManager>.Instance.SendEvent(hardPayment ? TrackEventName.TechUnlockHard : TrackEventName.TechUnlockSoft, "ModuleID", Module.name);
                _playerData.TechUnlocks.Add(Module.name);
                // The panel hides itself first, and ModuleUnlocked listeners run afterwards.
                gameObject.SetActive(false);
                ModuleUnlocked();
            }
            else
            {
                _popupManager.ShowOkPopup("%ERROR%", e.FailureReason, "OK", null);
            }
        }

        private void UpdateDescription()
        {
            _moduleName.text = _localizer.Convert(Module.moduleName);
            _requiredLevel.text = LvlPrefix + Module.requiredPlayerLevel;
            UpdateAddonDescriptions();
        }

        private void UpdateAddonDescriptions()
        {
            // Hiding everything first keeps panels beyond the new description count hidden. For
            // example, with 4 pooled panels and 2 descriptions, panels 0 and 1 are reused and
            // shown, while 2 and 3 stay hidden.
            foreach (AddonDescriptionPanel addonDescriptionPanel in _addonDescriptionPanels)
            {
                addonDescriptionPanel.gameObject.SetActive(false);
            }

            for (var i = 0; i < Module.ModDescription.Count; i++)
            {
                Module.ModuleAddonDescription addonDescription = Module.ModDescription[i];
                AddonDescriptionPanel addonDescriptionPanel;
                if (i < _addonDescriptionPanels.Count)
                {
                    addonDescriptionPanel = _addonDescriptionPanels[i];
                }
                else
                {
                    addonDescriptionPanel = CreateAddonDescription();
                    _addonDescriptionPanels.Add(addonDescriptionPanel);
                }

                addonDescriptionPanel.SetAddonDescription(addonDescription);
                addonDescriptionPanel.gameObject.SetActive(true);
            }
        }

        private AddonDescriptionPanel CreateAddonDescription()
        {
            AddonDescriptionPanel addonDescriptionPanel = _instantiator.InstantiatePrefabForComponent<AddonDescriptionPanel>(_addonDescriptionPanelPrefab);
            // Passing false keeps the prefab's local layout values relative to the new parent
            // instead of its world position.
            addonDescriptionPanel.transform.SetParent(_addonDescriptions, false);
            return addonDescriptionPanel;
        }

        private void UpdateIcon()
        {
            _moduleIcon.sprite = Module.icon;
            _modificationLabel.SetModule(Module);
        }

        private void UpdatePrice()
        {
            // Both roots are reset, so a reused panel shows no price from an earlier Configure.
            _softPriceRoot.SetActive(false);
            _hardPriceRoot.SetActive(false);

            // The soft price shows when the level requirement is met. Otherwise the hard price
            // shows only if the hard-cost flag is set, and with neither there is no price.
            if (IsAvailable)
            {
                _softPriceRoot.SetActive(true);
                _softPrice.text = Module.cost.ToString();
            }
            else if (IsAvailableByHardCost)
            {
                _hardPrice.text = Module.hardCost.ToString();
                _hardPriceRoot.SetActive(true);
            }
        }

        private void UpdateLockState()
        {
            _lockedByLevelGraphic.SetActive(!IsAvailable);
            // The previous-lock graphic needs both a too-low level and no hard-cost option, so it
            // never shows without the level lock.
            _lockedByPreviousGraphic.SetActive(!IsAvailable && !IsAvailableByHardCost);
        }
    }
}

/*
 * Renders a reward. A description line sits above a main reward area and a row of bonus panels.
 * SetRewardSettings sets the description, then SetMainReward stores the settings and shows a
 * Resources sprite, a ship drawn by a render controller, or a module icon with an info button.
 * AddBonuses then instantiates panels through the injector under _bonusesRoot. It skips anything
 * the main reward or the description already shows, and it hides the bonus area when no panel was
 * added. The render controller is created on the first ship reward and destroyed with this panel.
 */
using System;
using Data;

using JetBrains.Annotations;
using ShipBuilding.Modules;

using UI.Popup;

using UnityEngine;
using UnityEngine.UI;

using Utils.Localization;
using Data.SpecialOffer;

using Zenject;


namespace UI.Rewards
{
    public class RewardPanel : MonoBehaviour
    {
        /// <summary>
        /// Resources folder prefix, so a MainIcon of "X" loads the sprite at "SpecialOffers/X".
        /// </summary>
        private const string SimpleIconsPath = "SpecialOffers/";

        [SerializeField]
        private GameObject _bonusesPanelRoot;
        [SerializeField]
        private Text _description;
        [SerializeField]
        private Text _descriptionForCurrency;
        [SerializeField]
        private Transform _mainRewardImageRoot;
        [SerializeField]
        private Image _mainRewardImage;
        [SerializeField]
        private GameObject _mainRewardInfoButton;
        [SerializeField]
        private GameObject _mainRewardRawImageRoot;
        [SerializeField]
        private Ship _shipPrefab;

        [SerializeField]
        private AmountBonusPanel _softBonusPrefab;
        [SerializeField]
        private AmountBonusPanel _hardBonusPrefab;
        [SerializeField]
        private ModuleBonusPanel _moduleBonusPanel;
        [SerializeField]
        private ChestBonusPanel _chestBonusPanel;
        [SerializeField]
        private ShipBonusPanel _shipBonusPanel;
        /// <summary>
        /// Engine jet power passed to the ship shown as the main reward.
        /// </summary>
        [SerializeField]
        private float _enginesPowerForShipAsMainReward = 1f;
        [SerializeField]
        private RectTransform _bonusesRoot;
        [SerializeField]
        private TextureRenderController _textureRenderControllerPrefab;

        [Inject]
        private Localizer _localizer;
        [Inject]
        private IInstantiator _instantiator;
        [Inject]
        private BlueprintDatabase _blueprintDatabase;
        [Inject]
        private PopupManager _popupManager;

        /// <summary>
        /// Set only by a ship main reward, so ToggleShipGrid does nothing until then.
        /// </summary>
        private Ship _ship;
        private TextureRenderController _textureRenderController;
        /// <summary>
        /// Stored by SetMainReward and read by OnMainRewardClick.
        /// </summary>
        private RewardSettings _rewardSettings;

        /// <summary>
        /// Instantiated through the injector so that the controller's injected fields are filled.
        /// </summary>
        private void InitTextureRenderer()
        {
            _textureRenderController = _instantiator.InstantiatePrefabForComponent<TextureRenderController>(_textureRenderControllerPrefab);
        }

        /// <summary>
        /// Stops and destroys the lazily created render controller along with this panel. Nothing
        /// is done when no ship reward was ever shown.
        /// </summary>
        private void OnDestroy()
        {
            if (_textureRenderController != null)
            {
                _textureRenderController.Stop();
                UnityEngine.Object.Destroy(_textureRenderController.gameObject);
            }
        }

        public void SetRewardSettings(RewardSettings rewardSettings)
        {
            // For a simple icon, the soft currency amount is the visible text, formatted with
            // group separators ("N0": 12500 shows "12,500" under an English culture). Other types
            // show the localized DescriptionId instead.
            bool isSimpleIcon = rewardSettings.MainIconType == MainIconType.SimpleIcon;
            _description.gameObject.SetActive(!isSimpleIcon);
            _descriptionForCurrency.gameObject.SetActive(isSimpleIcon);
            if (isSimpleIcon)
            {
                _descriptionForCurrency.text = rewardSettings.SoftCurrency.ToString("N0");
            }
            else
            {
                _description.text = _localizer.Convert(rewardSettings.DescriptionId);
            }

            SetMainReward(rewardSettings);
            AddBonuses(rewardSettings);
        }

        [UsedImplicitly]
        public void ToggleShipGrid()
        {
            if (_ship == null) return;
            if (_ship.IsGridVisible) _ship.HideGrid();
            else _ship.ShowGrid();
        }

        /// <summary>
        /// Adds a chest panel and forces the bonus area visible, even if AddBonuses hid it.
        /// </summary>
        public void AddToBonuses(ChestSettings chest)
        {
            var chestBonusPanel = _instantiator.InstantiatePrefabForComponent<ChestBonusPanel>(_chestBonusPanel);
            chestBonusPanel.transform.SetParent(_bonusesRoot, false);
            chestBonusPanel.SetChestSettings(chest);

            _bonusesPanelRoot.SetActive(true);
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so iterating the children while destroying
        /// them is safe. The bonus area's visibility and the main reward are left unchanged.
        /// </summary>
        public void Clear()
        {
            foreach (Transform child in _bonusesRoot)
            {
                Destroy(child.gameObject);
            }
        }

        [UsedImplicitly]
        public void OnMainRewardClick()
        {
            // Only module main rewards have info to show, which matches the info button being
            // active only in that case.
            if (_rewardSettings.MainIconType != MainIconType.ModuleId) return;
            Module module = ModuleDatabase.Instance.GetModulePrefab(_rewardSettings.MainIcon);
            _popupManager.ShowModuleInfo(module);
        }

        private void SetMainReward(RewardSettings rewardSettings)
        {
            _rewardSettings = rewardSettings;

            switch (_rewardSettings.MainIconType)
            {
                case MainIconType.SimpleIcon:
                    // Resources.Load gives null for a missing path, which leaves the image with no
                    // sprite.
                    _mainRewardImage.sprite = Resources.Load<Sprite>(SimpleIconsPath + _rewardSettings.MainIcon);
                    _mainRewardImage.gameObject.SetActive(true);
                    _mainRewardImageRoot.gameObject.SetActive(true);
                    _mainRewardRawImageRoot.gameObject.SetActive(false);
                    _mainRewardInfoButton.SetActive(false);
                    break;
                case MainIconType.ShipId:
                    // The controller is created once and reused for later ship rewards on this
                    // panel.
                    if (_textureRenderController == null)
                    {
                        InitTextureRenderer();
                    }

                    Blueprint blueprint = _blueprintDatabase.GetBlueprint(_rewardSettings.MainIcon);
                    // The camera is sized to the ship after its blueprint is loaded, and the
                    // transform is then reset to the local origin with no rotation.
                    _ship = _textureRenderController.Show(_shipPrefab);
                    _ship.LoadBlueprint(blueprint, false, false, true);
                    _textureRenderController.ConfigureCameraSizeFor(_ship);
                    _ship.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    _ship.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                    _ship.IsBeingBuilt = false;
                    _ship.HideGrid(deselectFirst: true);
                    _ship.LoadGraphics(isEnemy: false, isRender: false);
                    _ship.EnableEngineJets(_enginesPowerForShipAsMainReward);
                    // Switches from the sprite root to the raw image root.
                    _mainRewardImageRoot.gameObject.SetActive(false);
                    _mainRewardRawImageRoot.SetActive(true);
                    _mainRewardInfoButton.SetActive(false);
                    break;
                case MainIconType.ModuleId:
                    Module module = ModuleDatabase.Instance.GetModulePrefab(_rewardSettings.MainIcon);
                    _mainRewardImage.sprite = module.icon;
                    _mainRewardImageRoot.gameObject.SetActive(true);
                    _mainRewardRawImageRoot.SetActive(false);
                    _mainRewardInfoButton.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// The flag records whether any bonus panel was created, and the bonus area is shown only
        /// in that case. A simple-icon reward with only soft currency and no modules or ships
        /// leaves it hidden.
        /// </summary>
        private void AddBonuses(RewardSettings rewardSettings)
        {
            bool hasElementsInRewardSetting = false;

            if (rewardSettings.HardCurrency != 0)
            {
                AddAmountBonus(_hardBonusPrefab, rewardSettings.HardCurrency);
                hasElementsInRewardSetting = true;
            }

            // Soft currency is not repeated as a bonus when it is already the simple-icon
            // description text.
            if (rewardSettings.SoftCurrency != 0 && rewardSettings.MainIconType != MainIconType.SimpleIcon)
            {
                AddAmountBonus(_softBonusPrefab, rewardSettings.SoftCurrency);
                hasElementsInRewardSetting = true;
            }
            
            foreach (string moduleId in rewardSettings.ModuleIds)
            {
                // Every module id equal to the main module is skipped, so duplicates of it are
                // skipped too.
                if (rewardSettings.MainIconType == MainIconType.ModuleId && moduleId == rewardSettings.MainIcon)
                {
                    continue;
                }

                var moduleBonusPanel = _instantiator.InstantiatePrefabForComponent<ModuleBonusPanel>(_moduleBonusPanel);
                moduleBonusPanel.SetModule(moduleId);
                moduleBonusPanel.transform.SetParent(_bonusesRoot, false);
                hasElementsInRewardSetting = true;
            }
            foreach (string shipId in rewardSettings.ShipIds)
            {
                // Likewise, a ship already shown as the main reward is not added again as a bonus.
                if (rewardSettings.MainIconType == MainIconType.ShipId && shipId == rewardSettings.MainIcon)
                {
                    continue;
                }
                
                var shipBonusPanel = _instantiator.InstantiatePrefabForComponent<ShipBonusPanel>(_shipBonusPanel);
                shipBonusPanel.SetShip(shipId);
                shipBonusPanel.transform.SetParent(_bonusesRoot, false);
                hasElementsInRewardSetting = true;
            }

            _bonusesPanelRoot.SetActive(hasElementsInRewardSetting);
        }

        /// <summary>
        /// Either currency prefab fits through the generic constraint. Parenting with
        /// worldPositionStays false lets the layout under _bonusesRoot place the panel.
        /// </summary>
        private void AddAmountBonus<T>(T prefab, int amount) where T : AmountBonusPanel
        {
            var bonusPanel = _instantiator.InstantiatePrefabForComponent<T>(prefab);
            bonusPanel.SetAmount(amount);

            bonusPanel.transform.SetParent(_bonusesRoot, false);
        }
    }
}

/*
 * Shows a button for the first available starter pack and opens that pack's popup on click. The
 * button listens to StarterPackService for pack updates and purchases. Each time, it re-reads the
 * first available pack and hides its own GameObject when there is none. Start opens the popup once
 * if the service reports a pack not yet shown, and Update shows the time left until expiry.
 */
using Data.StarterPack;
using Services;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI
{
    [RequireComponent(typeof(Button))]
    public class StarterPackButton : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        [SerializeField] private Text timeLeft;

        [Inject] private StarterPackService _starterPackService;
        [Inject] private PopupManager _popupManager;
        [Inject] private Settings _settings;
        
        private Button _button;
        private StarterPackData _starterPackData;

        private void Awake()
        {
            _button = GetComponent<Button>();
            // Awake's own call to OnStarterPacksUpdated may deactivate the object right away. In
            // that case Start and Update wait until a later update activates it again.
            _starterPackService.StarterPacksUpdated += OnStarterPacksUpdated;
            _starterPackService.StarterPackObtained += OnStarterPackObtained;
            OnStarterPacksUpdated();
            _button.onClick.AddListener(ShowStarterPackPopup);
        }

        private void Start()
        {
            if (_starterPackService.NewStarterPackNotShown)
            {
                ShowStarterPackPopup();
                _starterPackService.SetNewStarterPackShown();
            }
        }
        
        private void OnEnable()
        {
            _animator.Play("SellButtonIn");
        }

        private void Update()
        {
            // ExpiredTime is measured on the Time.realtimeSinceStartup clock. Once it has passed,
            // the last text shown stays unchanged.
            var timeLeftSeconds = _starterPackData.ExpiredTime - Time.realtimeSinceStartup;
            if (timeLeftSeconds < 0)
            {
                return;
            }
            timeLeft.text = Utils.StringUtil.TimeToString(timeLeftSeconds);
        }

        private void OnDestroy()
        {
            _starterPackService.StarterPacksUpdated -= OnStarterPacksUpdated;
            _starterPackService.StarterPackObtained -= OnStarterPackObtained;
        }

        private void OnStarterPackObtained(string s)
        {
            OnStarterPacksUpdated();
        }

        private void OnStarterPacksUpdated()
        {
            _starterPackData = _starterPackService.GetFirstAvailableStarterPack();
            gameObject.SetActive(_starterPackData != null);
        }
        
        private void ShowStarterPackPopup()
        {
            var bundleSettings = _settings.StarterPacksSettings.GetStarterPack(_starterPackData.BundleId);
            // The data comes from _starterPackData as it was at the last update, so the popup
            // opens whichever pack the button currently stands for.
            _popupManager.ShowStarterPackPopup(bundleSettings, null, null);
        }
    }
}

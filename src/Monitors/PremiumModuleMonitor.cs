/*
 * Shows a popup for a BlackMarket module that unlocks at the player's new level. If the level
 * changes while the PlayerMenu scene is active, the popup shows at once; otherwise the _show flag
 * defers it. Until PlayerMenu first loads, only a watcher is attached, and it swaps itself for
 * OnSceneLoaded. From then on, each later PlayerMenu load shows a pending popup, unless
 * PlayerPrefs records a shown level at or above the current one.
 */
using System.Linq;
using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Monitors
{
    public class PremiumModuleMonitor : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs key for the last level at which the popup was shown; GetInt returns 0 when
        /// the key is absent.
        /// </summary>
        public string PremiumModuleShownLevelKey = "premiumModuleShownLevel";
        
        [SerializeField] private PremiumModulePopup _popup;
        [Inject] private IInstantiator _instantiator;

        private bool _show;

        private void Awake()
        {
            SceneManager.sceneLoaded += OnSceneLoadedBeforeMenu;
            Data.PlayerData.Instance.PlayerLevelChanged += OnPlayerLevelChanged;
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoadedBeforeMenu;
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Data.PlayerData.Instance.PlayerLevelChanged -= OnPlayerLevelChanged;
        }

        private void OnPlayerLevelChanged()
        {
            if (IsPlayerMenu(SceneManager.GetActiveScene()))
            {
                ShowPopup();
            }
            else
            {
                // Deferred until a PlayerMenu scene load reaches OnSceneLoaded.
                _show = true;
            }
        }
        
        private void OnSceneLoadedBeforeMenu(Scene scene, LoadSceneMode loadSceneMode)
        {
            if(IsPlayerMenu(scene))
            {
                // A handler added during the sceneLoaded callback does not run for the load in
                // progress, so this first PlayerMenu load shows no pending popup.
                SceneManager.sceneLoaded -= OnSceneLoadedBeforeMenu;
                SceneManager.sceneLoaded += OnSceneLoaded;
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            var shownLevel = PlayerPrefs.GetInt(PremiumModuleShownLevelKey);
            if (!_show || !IsPlayerMenu(scene) ||
                shownLevel >= Data.PlayerData.Instance.PlayerLevel)
            {
                return;
            }
                
            ShowPopup();
        }

        private void ShowPopup()
        {
            _show = false;
            // The level is saved before the module lookup, so a level with no matching module is
            // still recorded as shown.
            PlayerPrefs.SetInt(PremiumModuleShownLevelKey, Data.PlayerData.Instance.PlayerLevel);
            PlayerPrefs.Save();
            
            // Takes the first BlackMarket-visible module whose required level equals the current
            // level exactly. If there is none, no popup is created.
            var module = Data.CustomScriptableObject<Data.ModuleDatabase>.Instance.values.FirstOrDefault(m => m.Visible == VisibilityType.BlackMarket && m.requiredPlayerLevel == Data.PlayerData.Instance.PlayerLevel);
            if (module != null)
            {
                var popup = _instantiator.InstantiatePrefabForComponent<PremiumModulePopup>(_popup);
                popup.SetModule(module);
                BehaviourSingleton<PopupManager>.Instance.ShowCustomPopup(popup, false);
            }
        }

        private static bool IsPlayerMenu(Scene scene)
        {
            return scene.name == "PlayerMenu";
        }
    }
}

/*
 * Enables the black-market entry button once the player's level reaches the configured unlock
 * level, swapping between available and unavailable graphics. Awake fills the unlock hint text and
 * sets the initial state, and Start subscribes to level changes to re-check it.
 */
using System;
using Data;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Controls {
	[RequireComponent(typeof(Button))]
	public class BlackMarketButton : MonoBehaviour {
		[SerializeField] private Text _unavailableLabel;
		[SerializeField] private GameObject _availableGraphic;
		[SerializeField] private GameObject _unavailableGraphic;

		[Inject] private PlayerData _playerData;

		[Inject] private Localizer _localizer;

		/// <summary>
		/// Recomputed on every read, so it always reflects the current level.
		/// </summary>
		private bool IsAvailable => CustomScriptableObject<Settings>.Instance.BlackMarketUnlockLevel <= _playerData.PlayerLevel;

		private bool _isPressed;

		public void GoToBlackMarket() {
			if (!IsAvailable || _isPressed) return;
			Doors.Instance.CloseAndChangeScene("BlackMarket", null);
			// Set after starting the scene change, so repeated clicks during the door transition
			// do nothing.
			_isPressed = true;
		}

		private void Awake() {
			_unavailableLabel.text = _localizer.Convert("%BLACK_MARKET_UNLOCK%", CustomScriptableObject<Settings>.Instance.BlackMarketUnlockLevel);
			UpdateGraphic();
			UpdateButton();
		}

		private void Start() {
			_playerData.PlayerLevelChanged += OnPlayerLevelChanged;
		}

		private void OnDestroy() {
			_playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
		}

		private void UpdateGraphic() {
			_availableGraphic.SetActive(IsAvailable);
			_unavailableGraphic.SetActive(!IsAvailable);
		}

		private void UpdateButton() {
			var button = GetComponent<Button>();
			button.interactable = IsAvailable;
		}

		private void OnPlayerLevelChanged() {
			UpdateGraphic();
			UpdateButton();
		}
	}
}

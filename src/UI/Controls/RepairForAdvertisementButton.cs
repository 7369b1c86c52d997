/*
 * Shows the repair-for-ad option only from the level set in Settings upward; a click plays a
 * rewarded video, and a successful result repairs the ship in the shipyard without price.
 */
using Advertisements;
using Data;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Controls
{
	[RequireComponent(typeof(Button))]
	public class RepairForAdvertisementButton : MonoBehaviour
	{

		[SerializeField]
		private GameObject _rootObject;

		[Inject]
		private Settings _settings;
		[Inject]
		private PlayerData _playerData;

		private Button _thisButton;

		private void Awake()
		{
			_thisButton = GetComponent<Button>();
			_thisButton.onClick.AddListener(OnClick);
			// OnDestroy removes this handler so the player data no longer holds a delegate to the
			// destroyed component.
			_playerData.PlayerLevelChanged += OnPlayerLevelChanged;
			Refresh();
		}

		private void OnEnable()
		{
			Refresh();
		}

		private void OnDestroy()
		{
			_playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
		}

		private void Refresh()
		{
			// Example: with RepairForAdLevel 5, level 4 hides the root object and level 5 shows
			// it.
			_rootObject.SetActive(_playerData.PlayerLevel >= _settings.RepairForAdLevel);
		}

		private void OnPlayerLevelChanged()
		{
			Refresh();
		}

		private void OnClick()
		{
			AdvertisingManager.Instance.ShowRewardedVideoWithCallback(AfterShowActionCallback);
		}

		private void AfterShowActionCallback(bool result)
		{
			if (!result)
			{
				return;
			}

			NonPersistentSingleton<ShipyardUI>.Instance.RepairShipWithoutPrice();
		}
	}
}

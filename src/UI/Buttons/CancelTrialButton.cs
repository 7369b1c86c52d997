/*
 * Shows the cancel-trial button only while the activated shipyard slot is a trial. On click it
 * first ends any camera drag, then asks the trial service to show the cancel popup for the current
 * slot.
 */
using Events;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Buttons
{
	[RequireComponent(typeof(Button))]
	public class CancelTrialButton : MonoBehaviour
	{
		[Inject]
		private ShipTrialService _shipTrialService;

		[Inject]
		private ShipyardUI _shipyardUi;

		private Button _button;
		
		[Inject]
		private void Initialize()
		{
			_button = GetComponent<Button>();
            _button.onClick.AddListener(OnClick);
			EventManager.Attach<ShipyardSlotActivated>(OnSlotActivated);
		}

		private void OnDestroy()
		{
			EventManager.Detach<ShipyardSlotActivated>(OnSlotActivated);
		}

		private void OnSlotActivated(ShipyardSlotActivated e)
		{
			var slot = Shipyard.Instance.GetSlotData(e.Slot);
			// A slot with no data counts as not a trial and hides the button.
			var isTrial = slot?.IsTrial ?? false;
			gameObject.SetActive(isTrial);
		}
		
		private void OnClick()
		{
			NonPersistentSingleton<BuildCameraController>.Instance.ForceEndDrag();
			_shipTrialService.ShowCancelTrialPopup(_shipyardUi.CurrentSlot);
		}
	}
}

/*
 * Shows a button for the ship trial that can be bought now and opens the buy popup when clicked.
 * The button stays visible only while the trial service reports a buyable trial. That check reruns
 * on every ShipTrialsUpdated event and on enable. While visible, the button counts down once a
 * second to the buy offer end time and hides itself at zero.
 */
using Data.ShipTrial;
using System.Collections;
using Services;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;
using UnityEngine.Events;

namespace UI
{
    [RequireComponent(typeof(Button))]
    public class BuyShipButton : MonoBehaviour
    {
		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private Text _timeLeft;
		[Inject]
		private ShipTrialService _shipTrialService;
		[Inject]
		private PopupManager _popupManager;
		[Inject]
		private Settings _settings;
		[Inject]
		private Data.PlayerData _playerData;
		[Inject]
		private ITimeService _timeService;
		[Inject]
		private ShipService _shipService;

		private Button _button;
		private ShipTrialData _shipTrialData;
		private Coroutine _coroutine;

		private void Awake()
		{
			_button = GetComponent<Button>();
			_button.onClick.AddListener(ShowBuyTrialShipPopup);
			// Subscribed in Awake, not OnEnable, so updates still arrive while the button is
			// hidden and can reactivate it. The handler is removed in OnDestroy.
			_shipTrialService.ShipTrialsUpdated += OnShipTrialsUpdated;
		}

		private void OnEnable()
		{
			// The refresh may deactivate the object, so activeSelf afterwards decides whether the
			// animation and countdown start.
			OnShipTrialsUpdated();

			if (_coroutine != null)
			{
				StopCoroutine(_coroutine);
			}

			if (gameObject.activeSelf)
			{
				_animator.Play("SellButtonIn");
				_coroutine = StartCoroutine(TimeLeftCoroutine(_shipTrialData.BuyOfferEndTime));
			}
		}

		private void OnDestroy()
		{
			_shipTrialService.ShipTrialsUpdated -= OnShipTrialsUpdated;
		}

		private void OnShipTrialsUpdated()
		{
			_shipTrialData = _shipTrialService.GetAvailableToBuy();

			var isActive = _shipTrialData != null;

			gameObject.SetActive(isActive);
		}
		
		private IEnumerator TimeLeftCoroutine(float endTime)
		{
			var timeLeft = endTime - _timeService.RealtimeSinceStartup;

			while (timeLeft > 0)
			{
				_timeLeft.text = StringUtil.TimeToString(timeLeft);

				yield return new WaitForSecondsRealtime(1f);
				// Counts down one per real second instead of rereading the clock: from 3.5 it
				// shows 3.5, 2.5, 1.5 and 0.5, then hides.
				timeLeft--;
			}

			gameObject.SetActive(false);
		}

        private void ShowBuyTrialShipPopup()
        {
            if (_shipTrialData != null)
            {
                BehaviourSingleton<PopupManager>.Instance.ShowBuyTrialShipPopup(_shipTrialData.Id, false);
            }
        }
    }
}

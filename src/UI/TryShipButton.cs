/*
 * Shows a button for the ship trial that can be tried now and opens the try popup when clicked.
 * Both the trial service's ShipTrialsUpdated event and OnEnable refresh the trial and show or hide
 * the button. A countdown to the try offer end time runs only for AvailableToTry trials; other
 * states hide the timer. When the countdown ends, the button hides, marks the trial unavailable
 * and asks the service to update its data.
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
	public class TryShipButton : MonoBehaviour
	{
		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private Text _timeLeft;
		[SerializeField]
		private GameObject _timerObject;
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
			_button.onClick.AddListener(ShowTrialPopup);
			_shipTrialService.ShipTrialsUpdated += OnShipTrialsUpdated;
		}

		private void OnEnable()
		{
			OnShipTrialsUpdated();

			if (gameObject.activeSelf)
			{
				_animator.Play("SellButtonIn");
			}

			StartCoroutine();
		}

		private void OnDestroy()
		{
			_shipTrialService.ShipTrialsUpdated -= OnShipTrialsUpdated;
		}

		private void OnShipTrialsUpdated()
		{
			_shipTrialData = _shipTrialService.GetAvailableToTry();

			// On a hidden button StartCoroutine does nothing because activeSelf is false.
			// SetActive(true) then triggers OnEnable, which refreshes again and starts the
			// countdown.
			if (_shipTrialData != null)
			{
				StartCoroutine();
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// This parameterless overload belongs to the class; the inner call with an IEnumerator
		/// argument goes to Unity's StartCoroutine. Any running countdown is stopped first, so two
		/// never write the text at once.
		/// </summary>
		private void StartCoroutine()
		{
			if (gameObject.activeSelf)
			{
				if (_coroutine != null)
				{
					StopCoroutine(_coroutine);
				}

				if (_shipTrialData.State == ShipTrialState.AvailableToTry)
				{
					_coroutine = StartCoroutine(TimeLeftCoroutine(_shipTrialData.TryOfferEndTime));
					_timerObject.SetActive(true);
				}
				else
				{
					_timerObject.SetActive(false);
				}
			}
		}

		private IEnumerator TimeLeftCoroutine(float endTime)
		{
			var timeLeft = endTime - _timeService.RealtimeSinceStartup;

			while (timeLeft > 0)
			{
				_timeLeft.text = StringUtil.TimeToString(timeLeft);

				yield return new WaitForSecondsRealtime(1f);
				timeLeft--;
			}

			gameObject.SetActive(false);
			// Once the local countdown runs out, the trial is set to Unavailable before the
			// service updates, so the next refresh no longer treats it as triable.
			_shipTrialData.SetUnavailable();
			_shipTrialService.UpdateData();
		}

		private void ShowTrialPopup()
		{
			if (_shipTrialData != null)
			{
				BehaviourSingleton<PopupManager>.Instance.ShowTryShipPopup(_shipTrialData.Id);
			}
		}
	}
}

/*
 * Drives the free-bundle button. It shows the configured reward amounts and switches between a
 * price label and a cooldown timer based on the monitor's locked flag. Clicks request the bundle
 * from the server and show the reward popup. Event-manager subscriptions re-read the lock state on
 * availability and play a six-second highlight on request.
 */
using System.Collections;
using Constants;
using Data;
using Monitors;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.Controls {
	[RequireComponent(typeof(Button))]
	public class FreeBundleButton : MonoBehaviour {
		[SerializeField] private Text _hardAmount;
		[SerializeField] private Text _softAmount;
		[SerializeField] private Text _timer;
		[SerializeField] private Text _price;
		
		[SerializeField] private Text _timerLabel;


		[SerializeField] private Animator m_animator;
		[SerializeField] private Image _animatorImage;
		
		private Button _button;

		private IEnumerator _delayCoroutine;
	  
		private void Awake() {
		  _hardAmount.text = CustomScriptableObject<Settings>.Instance.FreeBundleHardReward.ToString();
		  _softAmount.text = CustomScriptableObject<Settings>.Instance.FreeBundleSoftReward.ToString();
		  _button = GetComponent<Button>();
		  EventManager.Attach<Events.FreeBundleAvailableEvent>(OnFreeButtonAvailable);
		  EventManager.Attach<HighlightFreePurchase>(FreePurchase);
		}



		public void FreePurchase (HighlightFreePurchase e) {
			m_animator.Play("HighlightFreePurchase");
			StartCoroutine(StopAnimation());
		}

		/// <summary>
		/// Hides the highlight image and resets the animator to its Empty state six seconds after
		/// the highlight starts.
		/// </summary>
		IEnumerator StopAnimation() {
			yield return new WaitForSeconds(6);
			_animatorImage.gameObject.SetActive(false);
			m_animator.Play("Empty");
		}

		private void Start() {
		  _button.onClick.AddListener(OnClick);
		  SetLocked(FreeBundleMonitor.FreeBundleLocked);
		}

		private void OnDestroy() {
		  EventManager.Detach<Events.FreeBundleAvailableEvent>(OnFreeButtonAvailable);
		  EventManager.Detach<HighlightFreePurchase>(FreePurchase);
		}

		private void OnFreeButtonAvailable(Events.FreeBundleAvailableEvent e) {
		  SetLocked(FreeBundleMonitor.FreeBundleLocked);
		}

		private void SetLocked(bool locked) {
		  _timerLabel.gameObject.SetActive(locked);
		  _timer.gameObject.SetActive(locked);
		  _price.gameObject.SetActive(!locked);
		  _button.interactable = !locked;
		  if (!locked) return;
		  // Coroutines cannot start on an inactive object, so the countdown is skipped while
		  // hidden.
		  if (!gameObject.activeInHierarchy) {
			return;
		  }

		  // Stops the previous countdown so two never write the timer at once.
		  if (_delayCoroutine != null) StopCoroutine(_delayCoroutine);
		  // Remaining seconds until the cooldown ends; e.g. gained at 1000 with cooldown 3600 and
		  // server time 2000 gives 2600.
		  var delay = PlayerData.Instance.TimeOfLastGainedFreeBundle + Data.CustomScriptableObject<Settings>.Instance.FreeBundleCooldown - PlayerData.Instance.ServerTime;
		  _delayCoroutine = DelayCoroutine(delay);
		  StartCoroutine(_delayCoroutine);
		}

		private IEnumerator DelayCoroutine(long delay) {
		  // Ticks once per real-time second, and a zero or negative delay writes nothing. It only
		  // updates text; unlocking waits for the availability event.
		  for (long i = delay; i > 0; i--) {
			_timer.text = StringUtil.TimeToString(i);
			yield return new WaitForSecondsRealtime(1);
		  }
		}
  
		private void OnClick() {
		  PopupManager.Instance.ShowLoadPopup();
		  ServerManager.Instance.TakeFreeBundle(() => {
			PopupManager.Instance.HideLoadPopup();
			PopupManager.Instance.ShowDailyRewardPopup(
				CustomScriptableObject<Settings>.Instance.FreeBundleHardReward,
				CustomScriptableObject<Settings>.Instance.FreeBundleSoftReward);
			EventManager.Send(new DailyFreePurchasesEvent());
		  }
		  );
		}
	}

	/// <summary>
	/// Carries no data; sending it only triggers FreePurchase on subscribed buttons.
	/// </summary>
	public class HighlightFreePurchase : EventManager.IEvent {
	}

}

/*
 * Shows a button for claiming a referred-ship bundle once the tutorial has reached the
 * melee-unlocked state and at least one such bundle is available. Visibility is recomputed on
 * Start, on ship available or taken, and on tutorial state changes. Subscriptions live from Awake
 * to OnDestroy, so they keep working while the object is hidden.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using Events;
using Purchases;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Controls {
	[RequireComponent(typeof(Button))]
	public class ReferredShipTakeButton : MonoBehaviour {
		[SerializeField] private Animator _animator;
		[Inject]
		private PurchasesService _purchasesService;

		[Inject]
		private PopupManager _popupManager;
		
		private void Awake() {
			_purchasesService.ReferredShipAvailable += OnReferredShipAvailable;
			_purchasesService.ReferredShipTaken += OnReferredShipTaken;
			FirstTimeFlow.Instance.StateChanged += OnTutorialStateChanged;
			GetComponent<Button>().onClick.AddListener(OnClick);
		}

		private void Start() {
			UpdateVisible();
		}

		private void OnDestroy() {
			_purchasesService.ReferredShipAvailable -= OnReferredShipAvailable;
			_purchasesService.ReferredShipTaken -= OnReferredShipTaken;
			FirstTimeFlow.Instance.StateChanged -= OnTutorialStateChanged;
		}

		private void OnTutorialStateChanged() {
			UpdateVisible();
		}

		private void OnClick() {
			var availableBundles = _purchasesService.GetAvailableReferredShipBundles();
			if (availableBundles.Count <= 0) return;
			// Re-fetches the list rather than trusting the visible state, and opens the popup for
			// the first bundle only.
			_popupManager.ShowReferredShipPopup(availableBundles.First());
		}

		private void UpdateVisible() {
			gameObject.SetActive(FirstTimeFlow.Instance.GetCurrentState() >= FirstTimeFlow.State.MeleeUnlocked && _purchasesService.GetAvailableReferredShipBundles().Count > 0);
		}

		private void OnReferredShipTaken(string s) {
			UpdateVisible();
		}

		private void OnReferredShipAvailable(List<string> list) {
			UpdateVisible();
		}

		/// <summary>
		/// Replays the in-animation every time visibility turns on.
		/// </summary>
		private void OnEnable() {
			_animator.Play("SellButtonIn");
		}
	}
}

using System.Collections;
using System.Linq;
using Services;
using SpecialOffers;
using UnityEngine;
using Zenject;

namespace Monitors
{
	/// <summary>
	/// Wakes the special offer service when the next offer's time runs out, so the offer's button and popup go away.
	/// </summary>
	public class SpecialOffersMonitor : MonoBehaviour
	{
		[Inject] private SpecialOfferService _specialOfferService;
		[Inject] private ITimeService _timeService;

		private Coroutine _coroutine;

		private void Awake()
		{
			_specialOfferService.SpecialOffersUpdated += OnSpecialOffersUpdated;
		}

		private void Start()
		{
			OnSpecialOffersUpdated();
		}

		private void OnDestroy()
		{
			_specialOfferService.SpecialOffersUpdated -= OnSpecialOffersUpdated;
		}

		private void OnSpecialOffersUpdated()
		{
			if (_coroutine != null)
			{
				StopCoroutine(_coroutine);
				_coroutine = null;
			}

			var offers = _specialOfferService.GetAvailableSpecialOffers();
			if (offers.Count > 0)
			{
				_coroutine = StartCoroutine(DelayedCheck(offers.Min(x => x.Data.ExpiredTime)));
			}
		}

		private IEnumerator DelayedCheck(long endTime)
		{
			// Real time, like the offers' clock; the check runs once the end time has passed.
			yield return new WaitForSecondsRealtime(endTime - _timeService.RealtimeSinceStartup);
			while (_timeService.RealtimeSinceStartup < endTime)
			{
				yield return null;
			}

			_coroutine = null;
			_specialOfferService.CheckSpecialOffers();
		}
	}
}

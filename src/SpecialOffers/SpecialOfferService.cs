using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.SpecialOffer;
using Server;
using Server.Request;
using Services;
using UI.Popup;

namespace SpecialOffers
{
	/// <summary>
	/// The special offers (starter packs) on sale to the player. The server decides which offers the player gets and
	/// for how long (asked after each login, on a level change and after an offer is bought); the config says what
	/// each gives. An offer is available while the server has it on sale and its time has not run out. Buying goes
	/// through the store; only a paid purchase counts as obtained.
	/// </summary>
	public class SpecialOfferService
	{
		private readonly ServerManager _serverManager;
		private readonly Settings _settings;
		private readonly PlayerData _playerData;
		private readonly IBiller _biller;
		private readonly ITimeService _timeService;

		/// <summary>
		/// Bundles bought through this service whose store answer has not come yet.
		/// </summary>
		private readonly List<string> _purchasing = new List<string>();

		public event Action SpecialOffersUpdated = () => { };
		public event Action<string> SpecialOfferObtained = bundleId => { };

		/// <summary>
		/// False from the moment an offer that was not on sale before becomes available, until the offer button has
		/// opened it once.
		/// </summary>
		public bool NewSpecialOfferShown { get; private set; } = true;

		public SpecialOfferService(ServerManager serverManager, Settings settings, PlayerData playerData, IBiller biller,
			ITimeService timeService)
		{
			_serverManager = serverManager;
			_settings = settings;
			_playerData = playerData;
			_biller = biller;
			_timeService = timeService;

			EventManager.Attach<LoginCompleted>(OnLoginCompleted);
			EventManager.Attach<BundlePurchaseEvent>(OnBundlePurchased);
			_playerData.PlayerLevelChanged += UpdateSpecialOffers;
		}

		public bool IsAvailableSpecialOfferExists
		{
			get { return GetAvailableSpecialOffers().Count > 0; }
		}

		/// <summary>
		/// Asks the server which offers the player has now; SpecialOffersUpdated follows its answer.
		/// </summary>
		public void UpdateSpecialOffers()
		{
			_serverManager.Send(new UpdateSpecialOffersRequest(OnSpecialOffersReceived));
		}

		/// <summary>
		/// Tells the listeners to look again, e.g. once an offer's time has run out.
		/// </summary>
		public void CheckSpecialOffers()
		{
			SpecialOffersUpdated();
		}

		/// <summary>
		/// The offers on sale, in the server's order.
		/// </summary>
		public List<SpecialOffer> GetAvailableSpecialOffers()
		{
			return GetOffers(true);
		}

		/// <summary>
		/// The first offer on sale; with <paramref name="checkTimeLeft"/> false an offer whose time has run out on this
		/// clock still counts while the server has it on sale.
		/// </summary>
		public SpecialOffer GetFirstAvailableSpecialOffer(bool checkTimeLeft = true)
		{
			return GetOffers(checkTimeLeft).FirstOrDefault();
		}

		public bool IsSpecialOfferAvailable(string bundleId)
		{
			return GetAvailableSpecialOffers().Any(x => x.BundleId == bundleId);
		}

		public void SetNewSpecialOfferShown()
		{
			NewSpecialOfferShown = true;
		}

		/// <summary>
		/// Buys an available offer; SpecialOfferObtained follows a paid purchase. An offer not on sale is not bought.
		/// </summary>
		public void ObtainSpecialOffer(string bundleId)
		{
			if (!IsSpecialOfferAvailable(bundleId))
			{
				return;
			}

			_purchasing.Add(bundleId);
			BehaviourSingleton<PopupManager>.Instance.ShowLoadPopup();
			_biller.BuyItem(bundleId);
		}

		/// <summary>
		/// Of the bought offers whose chest was opened and is still running, the one whose chest is full again soonest;
		/// null when there is none.
		/// </summary>
		public StarterPackData GetFirstChestOnRestoration()
		{
			var now = _timeService.RealtimeSinceStartup;
			return _playerData.StarterPacks.GetReadOnlyData()
				.Where(x => x.State == StarterPackState.Purchased && x.ChestOpened
					&& x.ChestExpiredTime > now && x.ChestRestorationExpiredTime > now)
				.Where(x =>
				{
					var settings = _settings.StarterPacksSettings.GetStarterPack(x.BundleId);
					return settings != null && settings.ChestExists;
				})
				.OrderBy(x => x.ChestRestorationExpiredTime)
				.FirstOrDefault();
		}

		private List<SpecialOffer> GetOffers(bool checkTimeLeft)
		{
			var now = _timeService.RealtimeSinceStartup;
			var offers = new List<SpecialOffer>();
			foreach (var data in _playerData.StarterPacks.GetReadOnlyData())
			{
				if (data.State != StarterPackState.Available || (checkTimeLeft && data.ExpiredTime <= now))
				{
					continue;
				}

				// An offer the config doesn't describe can't be shown.
				var settings = _settings.StarterPacksSettings.GetStarterPack(data.BundleId);
				if (settings != null)
				{
					offers.Add(new SpecialOffer(settings, data, _timeService));
				}
			}

			return offers;
		}

		private void OnLoginCompleted(LoginCompleted e)
		{
			UpdateSpecialOffers();
		}

		/// <summary>
		/// The server gives seconds left; they become end times on this clock.
		/// </summary>
		private void OnSpecialOffersReceived(List<SpecialOfferDataResponse> responses)
		{
			var shownBefore = GetAvailableSpecialOffers().Select(x => x.BundleId).ToList();
			var now = _timeService.RealtimeSinceStartup;

			_playerData.StarterPacks.SetData(responses.Select(x => new StarterPackData(x.BundleId, (long)(now + x.TimeLeft),
				x.State, (long)(now + x.ChestRestorationTimeLeft), x.ChestOpened, (long)(now + x.ChestTimeLeft),
				x.TimeOfStart)).ToList());

			if (GetAvailableSpecialOffers().Any(x => !shownBefore.Contains(x.BundleId)))
			{
				NewSpecialOfferShown = false;
			}

			SpecialOffersUpdated();
		}

		private void OnBundlePurchased(BundlePurchaseEvent e)
		{
			if (!_purchasing.Remove(e.Bundle))
			{
				return;
			}

			BehaviourSingleton<PopupManager>.Instance.HideLoadPopup();
			if (e.Success)
			{
				UpdateSpecialOffers();
				SpecialOfferObtained(e.Bundle);
			}
		}
	}
}

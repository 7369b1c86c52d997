using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.FreeOffers;
using Data.StarterPack;
using Services;
using UI;
using Zenject;

namespace FreeOffers
{
	/// <summary>
	/// The free offers (gifts) of the config and the chests they gave. An offer not taken yet is shown from its
	/// ShowButtonLevel and can be taken between PlayerMinLevel and PlayerMaxLevel; a premium offer is only for players
	/// who have paid. The server gives the offer and applies the same rules.
	/// </summary>
	public class FreeOffersService : AbstractChestsService
	{
		[Inject] private PlayerData _playerData;
		[Inject] private ServerManager _serverManager;
		[Inject] private Settings _settings;

		/// <summary>
		/// Empty default handlers let the events be raised with no subscribers and no null check.
		/// </summary>
		public event Action<FreeOfferSettings> FreeOfferAvailable = settings => { };
		public event Action<FreeOfferSettings> FreeOfferNeedToShow = settings => { };
		public event Action FreeOfferUnavailable = () => { };

		[Inject]
		private void Initialize()
		{
			_playerData.PlayerLevelChanged += CheckFreeOffers;
		}

		/// <summary>
		/// Announces the first offer to show (and whether it can be taken now), or that there is none.
		/// </summary>
		public void CheckFreeOffers()
		{
			var freeOfferSettings = GetFirstNeedToShowFreeOffer();
			if (freeOfferSettings == null)
			{
				FreeOfferUnavailable();
				return;
			}

			FreeOfferNeedToShow(freeOfferSettings);
			if (IsFreeOfferAvailable(freeOfferSettings))
			{
				FreeOfferAvailable(freeOfferSettings);
			}
		}

		public FreeOfferSettings GetFirstNeedToShowFreeOffer()
		{
			var level = _playerData.PlayerLevel;
			return _settings.FreeOffers.FreeOffers.FirstOrDefault(x =>
				IsOpenToPlayer(x) && level >= x.ShowButtonLevel && level <= x.PlayerMaxLevel);
		}

		public bool IsFreeOfferAvailable(FreeOfferSettings freeOfferSettings)
		{
			var level = _playerData.PlayerLevel;
			return freeOfferSettings != null && IsOpenToPlayer(freeOfferSettings)
				&& level >= freeOfferSettings.PlayerMinLevel && level <= freeOfferSettings.PlayerMaxLevel;
		}

		/// <summary>
		/// Takes the offer through the server when it can be taken now; a ship goes to the shipyard's current slot.
		/// onSuccess runs after the server has given it. An offer that can't be taken sends no request.
		/// </summary>
		public void TakeAvailableFreeOffer(string id, Action onSuccess)
		{
			if (!IsFreeOfferAvailable(_settings.FreeOffers.GetFreeOffer(id)))
			{
				return;
			}

			var shipyardUi = NonPersistentSingleton<ShipyardUI>.Instance;
			var slot = shipyardUi != null ? shipyardUi.CurrentSlot : 0;
			_serverManager.TakeFreeOffer(id, slot, () =>
			{
				CheckFreeOffers();
				CheckAvailableChests();
				onSuccess?.Invoke();
			});
		}

		public override ChestSettings GetChestSettings(ChestData chestData)
		{
			var freeOfferSettings = _settings.FreeOffers.GetFreeOffer(chestData.BundleId);
			if (freeOfferSettings != null) return freeOfferSettings.Chest;
			throw new Exception($"Chest settings {chestData.BundleId} not exists");
		}

		protected override List<ChestData> GetChestsData()
		{
			return _playerData.FreeOffers.Chests;
		}

		private bool IsOpenToPlayer(FreeOfferSettings freeOfferSettings)
		{
			return (!freeOfferSettings.Premium || _playerData.IsPremium)
				&& !_playerData.FreeOffers.FreeOffers.Any(x => x.Id == freeOfferSettings.Id && x.Taken);
		}
	}
}

using System;
using System.Linq;
using Data.StarterPack;
using SpecialOffers;

namespace Services
{
	/// <summary>
	/// The starter packs as the older screens see them: the special offers under their old names. It shares the
	/// special offers' state, so an offer opened by one screen counts as shown for the other.
	/// </summary>
	public class StarterPackService
	{
		private readonly SpecialOfferService _specialOfferService;

		public event Action StarterPacksUpdated = () => { };
		public event Action<string> StarterPackObtained = bundleId => { };

		public StarterPackService(SpecialOfferService specialOfferService)
		{
			_specialOfferService = specialOfferService;
			_specialOfferService.SpecialOffersUpdated += () => StarterPacksUpdated();
			_specialOfferService.SpecialOfferObtained += bundleId => StarterPackObtained(bundleId);
		}

		public bool NewStarterPackNotShown
		{
			get { return !_specialOfferService.NewSpecialOfferShown; }
		}

		public void SetNewStarterPackShown()
		{
			_specialOfferService.SetNewSpecialOfferShown();
		}

		/// <summary>
		/// The first offer that has the older screens' shape: a ship and a chest (their popup shows both).
		/// </summary>
		public StarterPackData GetFirstAvailableStarterPack()
		{
			var specialOffer = _specialOfferService.GetAvailableSpecialOffers()
				.FirstOrDefault(x => x.Settings.Reward.ShipIds.FirstOrDefault() != null && x.Settings.ChestExists);
			return specialOffer != null ? new StarterPackData(specialOffer.Data) : null;
		}

		public void ObtainStarterPack(string bundleId)
		{
			_specialOfferService.ObtainSpecialOffer(bundleId);
		}

		public StarterPackData GetFirstChestOnRestoration()
		{
			var data = _specialOfferService.GetFirstChestOnRestoration();
			return data != null ? new StarterPackData(data) : null;
		}
	}
}

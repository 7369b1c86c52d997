using System.Linq;

namespace Data.StarterPack
{
	/// <summary>
	/// The older, flat view of a starter pack: one ship, its hard currency and its chest. Made from the pack's config
	/// (<see cref="SpecialOffer.StarterPackSettings"/>), which converts to it where a caller needs this view.
	/// </summary>
	public class StarterPackSettings
	{
		public string BundleId;
		public string ShipId;
		public int HardCurrency;
		public SpecialOffer.ChestSettings Chest;

		/// <summary>
		/// The first ship of the reward stands for the pack's ship; null stays null.
		/// </summary>
		public static implicit operator StarterPackSettings(SpecialOffer.StarterPackSettings settings)
		{
			if (settings == null)
			{
				return null;
			}

			return new StarterPackSettings
			{
				BundleId = settings.BundleId,
				ShipId = settings.Reward.ShipIds.FirstOrDefault(),
				HardCurrency = settings.Reward.HardCurrency,
				Chest = settings.Chest
			};
		}
	}
}

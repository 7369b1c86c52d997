using System;
using Services;
using Utils;
using Utils.Localization;

namespace SpecialOffers
{
	/// <summary>
	/// One special offer on sale to the player: its config and its state from the server. Times are seconds on the time
	/// service's clock.
	/// </summary>
	public class SpecialOffer
	{
		private readonly ITimeService _timeService;

		public SpecialOffer(Data.SpecialOffer.StarterPackSettings settings, Data.SpecialOffer.StarterPackData data,
			ITimeService timeService)
		{
			Settings = settings;
			Data = data;
			_timeService = timeService;
		}

		public Data.SpecialOffer.StarterPackSettings Settings { get; }

		public Data.SpecialOffer.StarterPackData Data { get; }

		public string BundleId
		{
			get { return Settings.BundleId; }
		}

		/// <summary>
		/// Offers with a fake stock show a "packs remaining" counter that runs down as the offer ends.
		/// </summary>
		public bool IsFake
		{
			get { return Settings.FakePackExists; }
		}

		/// <summary>
		/// The packs the counter shows, as of the last <see cref="UpdateFakeAmount"/>.
		/// </summary>
		public int FakeAmount
		{
			get { return Data.FakePackSizeLeft; }
		}

		/// <summary>
		/// Seconds until the offer ends; with <paramref name="raw"/> false an ended offer gives 0 rather than a
		/// negative time.
		/// </summary>
		public float GetTimeLeft(bool raw)
		{
			var timeLeft = Data.ExpiredTime - _timeService.RealtimeSinceStartup;
			return raw ? timeLeft : Math.Max(0f, timeLeft);
		}

		public string GetFormattedTimeLeft()
		{
			return StringUtil.TimeToString(GetTimeLeft(false));
		}

		public string GetLocalizedDescription()
		{
			return BehaviourSingleton<Localizer>.Instance.Convert(Settings.DescriptionId);
		}

		/// <summary>
		/// The stock stays full until the last FakePackAvailableTime seconds of the offer, then runs down with the time
		/// left: a stock of 100 over 3600 seconds shows 50 with 1800 seconds left, and 0 once the offer has ended.
		/// </summary>
		public void UpdateFakeAmount()
		{
			if (!IsFake)
			{
				return;
			}

			var timeLeft = Math.Min(GetTimeLeft(false), Settings.FakePackAvailableTime);
			Data.FakePackSizeLeft = (int)Math.Ceiling(Settings.FakePackSize * timeLeft / Settings.FakePackAvailableTime);
		}
	}
}

/*
 * Tracks one ship trial's state and its try and buy offer windows. UpdateLocalTime turns the
 * stored time-left values into end times on the local realtime clock. The availability checks
 * compare that clock with those end times, so UpdateLocalTime must run first.
 */
using Newtonsoft.Json;
using Services;

namespace Data.ShipTrial
{
	public class ShipTrialData
	{
		[JsonProperty("id")]
		public string Id { get; private set; }

		[JsonProperty("state")]
		public ShipTrialState State { get; private set; }
		
		[JsonProperty("tryOfferEndTime")]
		public long TryOfferEndTime { get; private set; }

		[JsonProperty("tryOfferTimeLeft")]
		public long TryOfferTimeLeft { get; private set; }

		[JsonProperty("buyOfferEndTime")]
		public long BuyOfferEndTime { get; private set; }

		[JsonProperty("buyOfferTimeLeft")]
		public long BuyOfferTimeLeft { get; private set; }

		[JsonProperty("shipSlot")]
		public long ShipSlot { get; private set; }

		public void UpdateLocalTime(ITimeService timeService)
		{
			// With the clock at 100 s and 300 s left, the end time is 400; the cast drops any
			// fraction.
			TryOfferEndTime = (long)(timeService.RealtimeSinceStartup + TryOfferTimeLeft);
			BuyOfferEndTime = (long)(timeService.RealtimeSinceStartup + BuyOfferTimeLeft);
		}

		public bool IsAvailableToTry(ITimeService timeService)
		{
			// Preview counts as available with no time check, while AvailableToTry counts only
			// before its end time.
			return State == ShipTrialState.Preview || (State == ShipTrialState.AvailableToTry && timeService.RealtimeSinceStartup < TryOfferEndTime);
		}

		public bool IsAvailableToBuy(ITimeService timeService)
		{
			return State == ShipTrialState.AvailableToBuy && timeService.RealtimeSinceStartup < BuyOfferEndTime;
		}

		public void SetUnavailable()
		{
			State = ShipTrialState.Unavailable;
		}
	}
}

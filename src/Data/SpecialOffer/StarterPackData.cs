/*
 * Tracks the runtime state of one starter pack: its bundle id, its lifecycle state, and the start
 * and expiry times for the pack and its chest. Values come in through the single constructor,
 * whose parameter names match the JSON keys; afterwards, state changes only through SetState.
 * Equality and hashing use only BundleId, State and ExpiredTime, so two records that differ only
 * in chest fields or start time count as equal. StarterPacksData relies on this when it compares
 * its lists.
 */
using System;
using Newtonsoft.Json;

namespace Data.SpecialOffer
{
	public class StarterPackData
	{
		[JsonProperty("bundleId")] public string BundleId { get; private set; }
		[JsonProperty("state")] public StarterPackState State { get; private set; }
		[JsonProperty("expiredTime")] public long ExpiredTime { get; private set; }
		[JsonProperty("timeOfStart")] public long TimeOfStart { get; private set; }
		[JsonProperty("chestExpiredTime")] public long ChestExpiredTime { get; private set; }
		[JsonProperty("chestRestorationExpiredTime")] public long ChestRestorationExpiredTime { get; private set; }
		[JsonProperty("chestOpened")] public bool ChestOpened { get; private set; }

		/// <summary>
		/// Runtime-only value that is never written to or read from JSON.
		/// </summary>
		[JsonIgnore] public int FakePackSizeLeft;

		public StarterPackData(string bundleId, long expiredTime, StarterPackState state,
			long chestRestorationExpiredTime, bool chestOpened, long chestExpiredTime, long timeOfStart)
		{
			BundleId = bundleId;
			ExpiredTime = expiredTime;
			State = state;
			ChestRestorationExpiredTime = chestRestorationExpiredTime;
			ChestOpened = chestOpened;
			ChestExpiredTime = chestExpiredTime;
			TimeOfStart = timeOfStart;
		}

		/// <summary>
		/// A pack that is unavailable keeps that state; changing it is rejected with an exception.
		/// </summary>
		public void SetState(StarterPackState state)
		{
			if (State == StarterPackState.Unavailable)
			{
				throw new Exception($"Starter pack {BundleId} is unavailable. Can't change state to {state}");
			}

			State = state;
		}

		/// <summary>
		/// Assumes other is not null; the public override filters out null and foreign types before
		/// calling it.
		/// </summary>
		private bool Equals(StarterPackData other) 
			=> string.Equals(BundleId, other.BundleId) && State == other.State && ExpiredTime.Equals(other.ExpiredTime);

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires an exact type match, so an instance of a subclass never equals an instance
			// of this class.
			if (obj.GetType() != GetType()) return false;
			return Equals((StarterPackData)obj);
		}

		public override int GetHashCode()
		{
			// Mixes the same three fields that Equals compares, so equal records hash alike. A
			// null BundleId contributes 0.
			return ((BundleId != null ? BundleId.GetHashCode() : 0) * 397 ^ (int)State) * 397 ^ ExpiredTime.GetHashCode();
		}
		
		/// <summary>
		/// Prints only the fields that take part in equality.
		/// </summary>
		public override string ToString() => $"{nameof(BundleId)}: {BundleId}, {nameof(State)}: {State}, {nameof(ExpiredTime)}: {ExpiredTime}";
	}
}

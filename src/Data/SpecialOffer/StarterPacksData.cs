/*
 * Holds the list of starter pack states, serialized under starterPacks. It supports lookup by
 * bundle id and equality that depends on list order.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Data.SpecialOffer
{
	public class StarterPacksData
	{
		[JsonProperty("starterPacks")] private readonly List<StarterPackData> _starterPacks;

		public StarterPacksData(IEnumerable<StarterPackData> starterPacks = null)
		{
			// Copies the input so later changes to the caller's sequence do not reach this list. A
			// null argument gives an empty list.
			_starterPacks = starterPacks?.ToList() ?? new List<StarterPackData>();
		}

		public void SetData(IEnumerable<StarterPackData> starterPacksData)
		{
			// Replaces the contents in place, because the readonly field cannot be reassigned.
			_starterPacks.Clear();
			_starterPacks.AddRange(starterPacksData);
		}

		public StarterPackData GetData(string id)
		{
			// Returns the first pack with a matching id, or null if there is none; later
			// duplicates are ignored.
			return _starterPacks.FirstOrDefault(x => x.BundleId == id);
		}

		public IEnumerable<StarterPackData> GetReadOnlyData()
		{
			return _starterPacks.AsReadOnly();
		}

		private bool Equals(StarterPacksData other)
		{
			if (_starterPacks.Count != other._starterPacks.Count) return false;
			var i = 0;
			// Compares the lists element by element in order. The counter i advances with each
			// item that All visits, and All stops at the first mismatch.
			return _starterPacks.All(x => x.Equals(other._starterPacks[i++]));
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			if (obj.GetType() != GetType()) return false;
			return Equals((StarterPacksData)obj);
		}

		/// <summary>
		/// Hash is by the packs in order, as Equals compares them, so equal objects hash alike.
		/// </summary>
		public override int GetHashCode() =>  _starterPacks?.Aggregate(0, (hash, x) => hash * 397 ^ x.GetHashCode()) ?? 0;
		public override string ToString() => $"{nameof(_starterPacks)}: {string.Join(";", _starterPacks.Select(x => x.ToString()).ToArray())}";
	}
}

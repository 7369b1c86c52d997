/*
 * Wraps the list of configured starter packs; it copies the given sequence and finds a pack by
 * bundle id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Data.SpecialOffer
{
	[Serializable]
	public class StarterPacksSettings
	{
		[JsonProperty("starterPacks")] public List<StarterPackSettings> StarterPacks;

		public StarterPacksSettings(IEnumerable<StarterPackSettings> starterPacks)
		{
			StarterPacks = new List<StarterPackSettings>(starterPacks);
		}
		
		public StarterPackSettings GetStarterPack(string id)
		{
			// Returns null when no pack has the id; if there are duplicates, the first one wins.
			return StarterPacks.FirstOrDefault(x => x.BundleId == id);
		}
	}
}

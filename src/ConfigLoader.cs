using System.Collections.Generic;
using System.Linq;
using Data;
using Data.FreeOffers;
using Data.SpecialOffer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Applies the game's config, from the server or the bundled resource, over the settings, then tells the game.
/// </summary>
/// <remarks>
/// The config is one JSON object. Its keys that name a settings field (see <see cref="Settings"/>) replace that field;
/// the lists whose classes take them through a constructor ("dailyQuest", "freeOffers", "starterPacks") are built
/// here, and the "modules" and "ships" lists go to the module and blueprint databases. A missing key leaves the
/// field as it was, and a missing list gives an empty one.
/// </remarks>
public static class ConfigLoader
{
	public static void ApplyConfig(string config)
	{
		var root = JObject.Parse(config);
		var settings = Settings.Instance;

		JsonConvert.PopulateObject(config, settings, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
		settings.DailyQuests = new DailyQuests(GetList<DailyQuestsSettings>(root, "dailyQuest"));
		settings.FreeOffers = new FreeOffersSettings { FreeOffers = GetList<FreeOfferSettings>(root, "freeOffers") };
		settings.StarterPacksSettings = new StarterPacksSettings(GetList<StarterPackSettings>(root, "starterPacks"));

		// An asset without league art (as outside the editor) takes it from the config's logos.
		if (settings.leagueIcons == null || settings.leagueIcons.Length == 0)
		{
			settings.leagueIcons = settings.leagueLogos.Select(logo => Resources.Load<Sprite>("LeagueLogos/" + logo)).ToArray();
		}

		ModuleDatabase.Instance.ApplyConfig(GetList<ModuleData>(root, "modules"));
		BlueprintDatabase.Instance.ApplyConfig(GetList<ShipGridData>(root, "ships"));

		EventManager.Send(new ConfigApplied());
	}

	private static List<T> GetList<T>(JObject root, string key)
	{
		var token = root[key];
		if (token == null || token.Type == JTokenType.Null)
		{
			return new List<T>();
		}
		return token.ToObject<List<T>>();
	}
}

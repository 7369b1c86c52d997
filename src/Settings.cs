using System.Collections.Generic;
using Campaign.Settings;
using Data;
using Data.FreeOffers;
using Data.ShipTrial;
using Data.SpecialOffer;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game's settings asset. The player's options are kept in PlayerPrefs; the balance values come from the config
/// that <see cref="ConfigLoader"/> applies over the fields marked with their config keys.
/// </summary>
public class Settings : CustomScriptableObject<Settings>
{
	private const string SoundEnabledKey = "SoundEnabled";
	private const string ExpertModuleViewKey = "ExpertModuleView";
	private const string RecordingEnabledKey = "RecordingEnabled";

	public string applicationVersionHACK = "1.11";
	public string bundleVersionCode = "111";
	public string googlePlayRateURL = "market://details?id=com.example.game";
	public string appStoreRateURL = "itms-apps://itunes.apple.com/app/id0";

	/// <summary>
	/// League art, in the order of PlayerData.Leagues.
	/// </summary>
	public Sprite[] leagueIcons;

	public bool SoundEnabled { get; set; }
	public bool ExpertModuleView { get; set; }
	public bool RecordingEnabled { get; set; }

	/// <summary>
	/// Experience needed to reach each level, by level; past the end the last step keeps growing by the same amount.
	/// </summary>
	[JsonProperty("xpRequirements")]
	public List<long> XpRequirements = new List<long>();

	[JsonProperty("leagueLogos")]
	public string[] leagueLogos = new string[0];

	[JsonProperty("victoryTexts")]
	public string[] victoryTexts = new string[0];

	[JsonProperty("defeatTexts")]
	public string[] defeatTexts = new string[0];

	[JsonProperty("iapPrices")]
	public Dictionary<string, float> iap_prices = new Dictionary<string, float>();

	[JsonProperty("timeScaleButtonMinLevel")]
	public int TimeScaleButtonMinLevel;

	[JsonProperty("blackMarketUnlockLevel")]
	public int BlackMarketUnlockLevel;

	[JsonProperty("claimAvailableLevel")]
	public int ClaimAvailableLevel;

	[JsonProperty("interstitialsMinHeroLevel")]
	public int InterstitialsMinHeroLevel;

	[JsonProperty("offerWallMinHeroLevel")]
	public int OfferWallMinHeroLevel;

	[JsonProperty("repairForAdLevel")]
	public int RepairForAdLevel;

	[JsonProperty("rateGamePlayerLevelStage1")]
	public int RateGamePlayerLevelStage1;

	[JsonProperty("rateGamePlayerLevelStage2")]
	public int RateGamePlayerLevelStage2;

	[JsonProperty("rateGamePerPlayerLevelAfterStage2")]
	public int RateGamePerPlayerLevelAfterStage2;

	[JsonProperty("claimInterval")]
	public long ClaimInterval;

	[JsonProperty("freeBundleCooldown")]
	public long FreeBundleCooldown;

	[JsonProperty("freeBundleHardReward")]
	public int FreeBundleHardReward;

	[JsonProperty("freeBundleSoftReward")]
	public int FreeBundleSoftReward;

	[JsonProperty("interstitialsWinCount")]
	public int InterstitialsWinCount;

	[JsonProperty("rerollForAdLimit")]
	public int RerollForAdLimit;

	[JsonProperty("visibleButtonNews")]
	public bool VisibleButtonNews;

	[JsonProperty("suddenStartTimer")]
	public float suddenStartTimer;

	[JsonProperty("suddenDpsIncrease")]
	public float suddenDpsIncrease;

	[JsonProperty("graphicsSwitchSettings")]
	public GraphicsSwitchSettings GraphicsSwitchSettings = new GraphicsSwitchSettings();

	/// <summary>
	/// The store's bundles: what each gives and whether it brings a ship or a chest.
	/// </summary>
	[JsonProperty("purchases")]
	public List<PurchaseSettings> Purchases = new List<PurchaseSettings>();

	[JsonProperty("shipTrials")]
	public List<ShipTrialSettings> ShipTrials = new List<ShipTrialSettings>();

	[JsonProperty("placements")]
	public List<PlacementSettings> Placements = new List<PlacementSettings>();

	[JsonProperty("campaigns")]
	public List<CampaignSettings> Campaigns = new List<CampaignSettings>();

	/// <summary>
	/// Built by ConfigLoader from the config's "dailyQuest" list (the class takes its list through its constructor).
	/// </summary>
	[JsonIgnore]
	public DailyQuests DailyQuests = new DailyQuests(new List<DailyQuestsSettings>());

	/// <summary>
	/// Built by ConfigLoader from the config's "freeOffers" list.
	/// </summary>
	[JsonIgnore]
	public FreeOffersSettings FreeOffers = new FreeOffersSettings();

	/// <summary>
	/// Built by ConfigLoader from the config's "starterPacks" list.
	/// </summary>
	[JsonIgnore]
	public StarterPacksSettings StarterPacksSettings = new StarterPacksSettings(new List<StarterPackSettings>());

	public override void Initialize()
	{
		base.Initialize();
		SoundEnabled = PlayerPrefs.GetInt(SoundEnabledKey, 1) != 0;
		ExpertModuleView = PlayerPrefs.GetInt(ExpertModuleViewKey, 0) != 0;
		RecordingEnabled = PlayerPrefs.GetInt(RecordingEnabledKey, 0) != 0;
	}

	/// <summary>
	/// Keeps the player's options.
	/// </summary>
	public void Save()
	{
		PlayerPrefs.SetInt(SoundEnabledKey, SoundEnabled ? 1 : 0);
		PlayerPrefs.SetInt(ExpertModuleViewKey, ExpertModuleView ? 1 : 0);
		PlayerPrefs.SetInt(RecordingEnabledKey, RecordingEnabled ? 1 : 0);
		PlayerPrefs.Save();
	}

	public long GetXPRequirementForLevel(int level)
	{
		var last = XpRequirements.Count - 1;
		if (level <= last)
		{
			return XpRequirements[Mathf.Max(level, 0)];
		}

		var step = XpRequirements[last] - XpRequirements[last - 1];
		return XpRequirements[last] + step * (level - last);
	}
}

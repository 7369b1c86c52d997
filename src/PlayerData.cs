/*
 * Keeps the player's profile as one singleton object: JSON-keyed members are filled from the
 * profile, while currency, level and experience pass through properties that return
 * FirstTimeFlow's fake values whenever its fakeStatistics flag is on. Two fixed tables map rating
 * to a league and level to a localized title, each searched from its highest threshold down.
 * AddExperience can raise the level, which fires PlayerLevelChanged and an analytics call. Names
 * passed to InsertEnemyName go into a ring kept in PlayerPrefs, separate from the profile JSON,
 * and GetEnemyName draws from it at random.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Data
{
	/// <summary>
	/// One row of the Leagues table; minRating is the lowest rating that places a player in this
	/// league.
	/// </summary>
	public class LeagueData
	{
		public int minRating;
		public float damageAndHealthBonus;
		public string name;
		public bool canLosePoints;
		public string achievementName;
		public string shareImageUrl;
	}

	/// <summary>
	/// None and Unselected are the same value 0, the default of a Genders field, so an unset gender
	/// and an unselected one compare equal.
	/// </summary>
	public enum Genders
	{
		None,
		Unselected = None,
		Male,
		Female
	}

/// <summary>
/// Saves and loads data. Most properties of this class is reset only on game creation
/// </summary>
/// <remarks>
/// Only the members with a JSON key are read from (and written to) the player's profile, e.g. with
/// JsonConvert.PopulateObject.
/// </remarks>
[JsonObject(MemberSerialization.OptIn)]
public class PlayerData : Singleton<PlayerData>
{
	[JsonProperty("sessionId")]
	public string SessionId;
	[JsonProperty("nickname")]
	public string Nickname = "default";
	/// <summary>
	/// Real values behind SoftCurrency, HardCurrency, PlayerLevel and PlayerExperience; the getters
	/// bypass them while FirstTimeFlow's fakeStatistics is on.
	/// </summary>
	private int m_softCurrency;
	private int m_hardCurrency;
    private int m_playerLevel;
    private long m_playerExperience;
    /// <summary>
    /// Carries no JsonProperty, so under opt-in serialization the profile JSON neither fills nor
    /// writes it.
    /// </summary>
    public List<LeaderBoardItem> Leaderboard;
	[JsonProperty("rating")]
	public int Rating;
	[JsonProperty("wins")]
	public int wins;
	[JsonProperty("losses")]
	public int losses;
	[JsonProperty("isPremium")]
	public bool IsPremium;
	[JsonProperty("techUnlocks")]
	public List<string> TechUnlocks = new List<string>();

	/// <summary>
	/// The last ServerTime written and the realtimeSinceStartup reading taken at that moment; the
	/// getter adds the seconds elapsed since then.
	/// </summary>
	private long m_serverTime;
	private float m_serverTimeSetAt;

	/// <summary>
	/// The server's clock in seconds since 1970. A value set from a server reply keeps running on
	/// the game's realtime clock, so timers and the daily reset move between replies.
	/// </summary>
	[JsonProperty("serverTime")]
	public long ServerTime
	{
		// Elapsed realtime is truncated to whole seconds: set to 1000 at realtime 50.0, a read at
		// 62.7 returns 1000 + 12 = 1012.
		get { return m_serverTime + (long)(Time.realtimeSinceStartup - m_serverTimeSetAt); }
		set
		{
			m_serverTime = value;
			m_serverTimeSetAt = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// Raised when the stored level changes, but not when the login first fills it.
	/// </summary>
	public event Action PlayerLevelChanged;

	/// <summary>
	/// Sorted by ascending minRating; the rating lookups scan from the end and take the first row
	/// whose minRating is at or below the rating, so the first row's -1 catches every rating from
	/// -1 up that no higher row takes.
	/// </summary>
	public readonly List<LeagueData> Leagues = new List<LeagueData>
	{
		new LeagueData { minRating = -1, damageAndHealthBonus = 0.05f, name = "%LEAGUE_STONE%", canLosePoints = false, achievementName = "les", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_stone_158x158.png" },
		new LeagueData { minRating = 25, damageAndHealthBonus = 0.03f, name = "%LEAGUE_IRON%", canLosePoints = false, achievementName = "lei", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_iron_158x158.png" },
		new LeagueData { minRating = 100, damageAndHealthBonus = 0.015f, name = "%LEAGUE_BRONZE%", canLosePoints = false, achievementName = "leb", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_bronze_158x158.png" },
		new LeagueData { minRating = 250, damageAndHealthBonus = 0.005f, name = "%LEAGUE_SILVER%", canLosePoints = false, achievementName = "les", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_silver_158x158.png" },
		new LeagueData { minRating = 450, damageAndHealthBonus = 0, name = "%LEAGUE_GOLD%", canLosePoints = false, achievementName = "leg", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_gold_158x158.png" },
		new LeagueData { minRating = 650, damageAndHealthBonus = 0, name = "%LEAGUE_PLATINUM%", canLosePoints = false, achievementName = "lep", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_platinum_158x158.png" },
		new LeagueData { minRating = 850, damageAndHealthBonus = 0, name = "%LEAGUE_DIAMOND%", canLosePoints = true, achievementName = "led", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_diamond_158x158.png" },
        new LeagueData { minRating = 925, damageAndHealthBonus = 0, name = "%LEAGUE_CHAMPION%", canLosePoints = true, achievementName = "lec", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_champion_158x158.png" },
		new LeagueData { minRating = 1000, damageAndHealthBonus = 0, name = "%LEAGUE_MASTER%", canLosePoints = true, achievementName = "lem", shareImageUrl = "http://cdn.example/leagues/Facebook_preview_master_158x158.png" },
	};


	public class TitleData
	{
		public int minLevel;
		public string title;
	}
	
	/// <summary>
	/// Sorted by ascending minLevel; Title scans it from the end, like the league lookups.
	/// </summary>
	public readonly List<TitleData> titleData = new List<TitleData>
	{
		new TitleData { minLevel = 1, title = "%TITLE_1%" },
		new TitleData { minLevel = 5, title = "%TITLE_2%" },
		new TitleData { minLevel = 8, title = "%TITLE_3%" },
		new TitleData { minLevel = 11, title = "%TITLE_4%" },
		new TitleData { minLevel = 14, title = "%TITLE_5%" },
		new TitleData { minLevel = 17, title = "%TITLE_6%" },
		new TitleData { minLevel = 20, title = "%TITLE_7%" },
		new TitleData { minLevel = 23, title = "%TITLE_8%" },
		new TitleData { minLevel = 26, title = "%TITLE_9%" },
		new TitleData { minLevel = 29, title = "%TITLE_10%" },
		new TitleData { minLevel = 32, title = "%TITLE_11%" },
		new TitleData { minLevel = 35, title = "%TITLE_12%" },
		new TitleData { minLevel = 38, title = "%TITLE_13%" },
		new TitleData { minLevel = 41, title = "%TITLE_14%" },
		new TitleData { minLevel = 44, title = "%TITLE_15%" },
		new TitleData { minLevel = 47, title = "%TITLE_16%" },
		new TitleData { minLevel = 50, title = "%TITLE_17%" },
		
	};

	/// <summary>
	/// Ring of remembered opponent names, saved to PlayerPrefs. m_enemyNameIndex is the next slot
	/// InsertEnemyName writes.
	/// </summary>
	private List<string> m_enemyNames = new List<string>();

	private int m_enemyNameIndex = 0;
	
	public string Title
	{
		get
		{
			// Level 9 passes the rows from 50 down to 11 and stops at minLevel 8, giving the
			// localized %TITLE_3%; a level below 1 matches no row and gets the unknown title.
			for (int i = titleData.Count - 1; i >= 0; i--)
			{
				if (titleData[i].minLevel <= PlayerLevel)
                    return BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert(titleData[i].title);
			}

			return BehaviourSingleton<Utils.Localization.Localizer>.Instance.Convert("%TITLE_UNKNOWN%");
		}
	}

    /// <summary>
    /// Experience held divided by the requirement for the next level, e.g. 150 of 600 gives 0.25;
    /// since AddExperience keeps only the remainder after a level-up, this is progress within the
    /// current level.
    /// </summary>
    public float experiencePercentageToNextLevel { get
    {
        var expToNext = Settings.Instance.GetXPRequirementForLevel(PlayerLevel + 1);
        return PlayerExperience / (float)expToNext;
    }
    }

	[JsonProperty("experience")]
	public long PlayerExperience
	{
        // With fakeStatistics on, reads and writes both go to FirstTimeFlow's fakeExperience,
        // leaving the real value untouched.
        get { return FirstTimeFlow.Instance.fakeStatistics ? FirstTimeFlow.Instance.fakeExperience : m_playerExperience; }
		set 
		{
            if (FirstTimeFlow.Instance.fakeStatistics)
                FirstTimeFlow.Instance.fakeExperience = value;
            else
			m_playerExperience = value;
		}
	}

	[JsonProperty("softCurrency")]
	public int SoftCurrency
	{
        get { return FirstTimeFlow.Instance.fakeStatistics ? FirstTimeFlow.Instance.fakeSoft : m_softCurrency; }
        // Unlike PlayerExperience, the setter always writes the real field, so while
        // fakeStatistics is on a newly set value is not seen through the getter.
        set { m_softCurrency = value; }
	}

	[JsonProperty("hardCurrency")]
	public int HardCurrency
	{
        get { return FirstTimeFlow.Instance.fakeStatistics ? FirstTimeFlow.Instance.fakeHard : m_hardCurrency; }
        // Same split as SoftCurrency: fake value on read, real field on write.
        set { m_hardCurrency = value; }
	}

	[JsonProperty("level")]
	public int PlayerLevel
	{
        get { return FirstTimeFlow.Instance.fakeStatistics ? FirstTimeFlow.Instance.fakeLevel : m_playerLevel; }
        set
        {
            // The setter compares against and writes the real field whatever fakeStatistics says;
            // setting the same value does nothing, and an old value of 0 marks a level never
            // filled, so a change from 0 raises no PlayerLevelChanged.
            if (m_playerLevel == value) return;
            var levelUp = m_playerLevel != 0;
            m_playerLevel = value;
            if (levelUp) PlayerLevelChanged?.Invoke();
        }
	}

    public string GetEnemyName()
    {
        // Loads the stored or default names on first use; UnityEngine.Random.Range with ints
        // excludes its upper bound, so any index from 0 to Count - 1 can come out.
        if (m_enemyNames.Count == 0)
        {
            LoadEnemyNames();
        }
        return m_enemyNames[UnityEngine.Random.Range(0, m_enemyNames.Count)];
    }

    private void LoadEnemyNames()
    {
        // Restores the saved list together with its next write slot; without saved names the five
        // defaults are used and m_enemyNameIndex keeps its current value, 0 unless set earlier.
        if (PlayerPrefs.HasKey("EnemyNames"))
        {
            m_enemyNames = JsonConvert.DeserializeObject<List<string>>(PlayerPrefs.GetString("EnemyNames"));
            m_enemyNameIndex = PlayerPrefs.GetInt("EnemyIndex");
        }
        else
        {
            m_enemyNames = new List<string>
            {
                "EO Ribatzki",
                "EO Admiral",
                "EO Juhoomi",
                "EO Zamp",
                "EO Sajur",
            };
        }
    }

    public void InsertEnemyName(string name)
    {
        // Names containing any of these three substrings are never remembered.
        if (name.Contains("default") || name.Contains("Training") || name.Contains("Challenger"))
        {
            return;
        }
        if (m_enemyNames.Count == 0)
        {
            LoadEnemyNames();
        }
        // A name already in the ring is skipped, so this method never adds a duplicate.
        if (m_enemyNames.Contains(name))
            return;
        // Writes into the next slot: with the five defaults and index 0, the first insert replaces
        // slot 0; once the index reaches the end of the list, the list grows by Add instead.
        if (m_enemyNameIndex < m_enemyNames.Count)
        {
            m_enemyNames[m_enemyNameIndex] = name;
        }
        else
        {
            m_enemyNames.Add(name);
        }
        m_enemyNameIndex += 1;
        // The index wraps at 15, capping the list at 15 names: at index 14 with 14 names, Add
        // makes 15 and the index returns to 0, so the next insert overwrites slot 0.
        if (m_enemyNameIndex >= 15)
        {
            m_enemyNameIndex = 0;
        }
        // Both keys are saved after every accepted insert, so LoadEnemyNames restores list and
        // slot together.
        PlayerPrefs.SetInt("EnemyIndex", m_enemyNameIndex);
        PlayerPrefs.SetString("EnemyNames", JsonConvert.SerializeObject(m_enemyNames));
    }
	
	/// <summary>
	/// Both start at -1 and carry no JsonProperty, so the profile JSON does not fill them.
	/// </summary>
	public int timeToNextDaily = -1;
	public int dailyProgress = -1;

	[JsonProperty("ffaShips")]
	public List<string> FfaShips = new List<string>();
	[JsonProperty("ffaTimer")]
	public float FfaTimer = 0;

	[JsonProperty("gender")]
	public Genders Gender = Genders.None;

	/// <summary>
	/// The ship trials the server offers this player (see ShipTrialService).
	/// </summary>
	[JsonProperty("shipTrials")]
	public List<ShipTrial.ShipTrialData> ShipTrials { get; set; } = new List<ShipTrial.ShipTrialData>();

	[JsonProperty("campaigns")]
	public List<global::Campaign.Data.CampaignData> Campaigns = new List<global::Campaign.Data.CampaignData>();

	/// <summary>
	/// Ships still owed from bought bundles, and the chests of bought bundles.
	/// </summary>
	[JsonProperty("purchases")]
	public PurchasesData Purchases = new PurchasesData();

	/// <summary>
	/// The free offers taken, and their chests.
	/// </summary>
	[JsonProperty("freeOffers")]
	public global::Data.FreeOffers.FreeOffersData FreeOffers = new global::Data.FreeOffers.FreeOffersData();

	[JsonProperty("starterPacks")]
	public SpecialOffer.StarterPacksData StarterPacks = new SpecialOffer.StarterPacksData();

	/// <summary>
	/// The install attribution; null until the server knows it.
	/// </summary>
	[JsonProperty("conversionData")]
	public ConversionData ConversionData;

	/// <summary>
	/// Rerolls for a rewarded video used in the current period, and the server time when the
	/// period's cooldown ends.
	/// </summary>
	[JsonProperty("rerollForAdCount")]
	public int RerollForAdCount;

	[JsonProperty("rerollForAdCooldownEnd")]
	public long RerollForAdCooldownEnd;

	/// <summary>
	/// Server times (seconds) of the last free bundle and the last friends' reward taken.
	/// </summary>
	[JsonProperty("timeOfLastGainedFreeBundle")]
	public long TimeOfLastGainedFreeBundle;

	[JsonProperty("timeOfLastGainedRewardForFriends")]
	public long TimeOfLastGainedRewardForFriends;


	public int GetLeagueIndexForRating(int r)
	{
		// Rating 300 passes the rows from 1000 down to 450 and returns 3, the row with minRating
		// 250; a rating under -1 matches no row and falls back to index 0.
		for (int i = Leagues.Count - 1; i >= 0; i--)
		{
			LeagueData league = Leagues[i];
			if (league.minRating <= r) return i;
		}

		return 0;
	}

	public LeagueData GetLeagueForRating(int r)
	{
		// Same scan as GetLeagueIndexForRating, but a rating under -1 yields null instead of the
		// first league.
		for (int i = Leagues.Count - 1; i >= 0; i--)
		{
			LeagueData league = Leagues[i];
			if (league.minRating <= r) return league;
		}

		return null;
	}

	public LeagueData GetNextLeague(LeagueData league)
	{
		// IndexOf gives -1 for a league not in the list, including null, so such input returns
		// Leagues[0]; the last league has no successor and returns null.
		int index = Leagues.IndexOf(league) + 1;

		if (index >= 0 && index < Leagues.Count)
			return Leagues[index];
		return null;
	}

    internal bool AddExperience(long p)
    {
		var newExperience = PlayerExperience + p;
		// The requirement is read before the level changes, so it is the one for the level being
		// reached.
		var required = Settings.Instance.GetXPRequirementForLevel(PlayerLevel + 1);
        // The full sum is stored first and replaced by the remainder on a level-up: 500 held, p =
        // 200 and requirement 600 give level + 1 with 100 experience, and true is returned.
        PlayerExperience += p;
		if (newExperience < required) return false;
    
			// Only one level is gained per call, even when the remainder exceeds the next level's
			// requirement.
			PlayerLevel++;
			PlayerExperience = newExperience - required;
			BehaviourSingleton<AnalyticsManager>.Instance.TrackLevelUp();
			return true;
    }
}
}

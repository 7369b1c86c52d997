using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Server.Request;
using UnityEngine;

/// <summary>
/// The player's counters and flags: the tutorial state, the statistics the profile shows, the daily quests and the
/// unlocked achievements. They are kept in a file in Application.persistentDataPath, and the same text is uploaded
/// to the server, which hands it back at login (<see cref="Load"/>).
/// </summary>
public class Achievements : BehaviourSingleton<Achievements>
{
	/// <summary>
	/// Sent once the player's achievements are loaded at login.
	/// </summary>
	public class AchievementsLoadedEvent : EventManager.IEvent
	{
	}

	public class Achievement
	{
		public string id;
		public string title;
		public string description;
	}

	/// <summary>
	/// Entering a league unlocks the achievement named in PlayerData.Leagues (the stone and silver leagues share
	/// "les"; the stone league is where everyone starts, so "les" is reached with silver).
	/// </summary>
	public static readonly List<Achievement> achievements = new List<Achievement>
	{
		new Achievement { id = "lei", title = "%LEAGUE_IRON%", description = "%LEAGUE_ENTRANCE_TITLE% %LEAGUE_IRON%" },
		new Achievement { id = "leb", title = "%LEAGUE_BRONZE%", description = "%LEAGUE_ENTRANCE_TITLE% %LEAGUE_BRONZE%" },
		new Achievement { id = "les", title = "%LEAGUE_SILVER%", description = "%LEAGUE_ENTRANCE_TITLE% %LEAGUE_SILVER%" },
		new Achievement { id = "leg", title = "%LEAGUE_GOLD%", description = "%LEAGUE_ENTRANCE_TITLE% %LEAGUE_GOLD%" },
		new Achievement { id = "lep", title = "%LEAGUE_PLATINUM%", description = "%LEAGUE_ENTRANCE_TITLE% %LEAGUE_PLATINUM%" },
		new Achievement { id = "led", title = "%LEAGUE_DIAMOND%", description = "%LEAGUE_ENTRANCE_TITLE% %LEAGUE_DIAMOND%" },
		new Achievement { id = "lec", title = "%LEAGUE_CHAMPION%", description = "%LEAGUE_ENTRANCE_TITLE% %LEAGUE_CHAMPION%" },
		new Achievement { id = "lem", title = "%LEAGUE_MASTER%", description = "%LEAGUE_ENTRANCE_TITLE% %LEAGUE_MASTER%" },
	};

	private const string FileName = "achievements.json";
	private const string UploadUrlExtension = "UploadAchievements";
	private const string UnlockedPrefix = "achievement_";
	private const string StartTimeKey = "startTime";
	private const string MaxRatingKey = "maxRating";
	private const string SeenShipKey = "seenShip";

	private const string Daily20BattlesKey = "Daily20Battles";
	private const string Daily10BattlesWinKey = "Daily10BattlesWin";
	private const string DailyWins3Key = "dailyWins3";
	private const string DailyLosingKey = "dailyLosing";
	private const string Daily2BattleFlotillasKey = "daily2BattleFlotillas";
	private const string DailyClaimRewardsFriendsKey = "dailyClaimRewardsFriends";
	private const string DailyFreePurchasesKey = "dailyFreePurchases";
	private const string DailyQuestCompleteKey = "DailyQuestComplete";
	private const int DailyQuestCount = 8;
	private const int WinsInARow = 3;

	/// <summary>
	/// The toast shown when an achievement unlocks.
	/// </summary>
	[SerializeField]
	private AchievementPopup m_achievementPopupPrefab;

	/// <summary>
	/// The daily counters as <see cref="GetDaily"/> last read them: battles played, battles won, wins in a row (kept
	/// once it reaches 3), battles lost, friends' rewards claimed and free bundles taken.
	/// </summary>
	public int daily20Battles;
	public int daily10BattlesWin;
	public int dailyWins3;
	public int dailyLosing;
	public int dailyClaimRewardsFriends;
	public int dailyFreePurchases;

	private SavedData m_data = new SavedData();
	private bool m_loaded;

	/// <summary>
	/// The file's (and the upload's) form: any value by key, and the daily quests' text values by key.
	/// </summary>
	private class SavedData
	{
		[JsonProperty("values")]
		public Dictionary<string, JToken> Values = new Dictionary<string, JToken>();

		[JsonProperty("dailyQuestData")]
		public Dictionary<string, string> DailyQuestData = new Dictionary<string, string>();
	}

	private static string FilePath
	{
		get { return Path.Combine(Application.persistentDataPath, FileName); }
	}

	protected override void Awake()
	{
		base.Awake();
		if (m_isDestroyed)
		{
			return;
		}

		// The saved file serves until the server's copy arrives at login.
		if (File.Exists(FilePath))
		{
			m_data = Parse(File.ReadAllText(FilePath)) ?? new SavedData();
		}
		GetDaily();
	}

	private void OnEnable()
	{
		if (m_isDestroyed)
		{
			return;
		}
		EventManager.Attach<BattleEndedEvent>(OnBattleEnded);
		EventManager.Attach<ShipDestroyedEvent>(OnShipDestroyed);
		EventManager.Attach<TechPurchaseEvent>(OnTechPurchase);
		EventManager.Attach<RatingChangedEvent>(OnRatingChanged);
		EventManager.Attach<BattleFlotillasEndedEvent>(OnBattleFlotillasEnded);
		EventManager.Attach<ClaimRewardsFriends>(OnClaimRewardsFriends);
		EventManager.Attach<DailyFreePurchasesEvent>(OnDailyFreePurchase);
	}

	private void OnDisable()
	{
		EventManager.Detach<BattleEndedEvent>(OnBattleEnded);
		EventManager.Detach<ShipDestroyedEvent>(OnShipDestroyed);
		EventManager.Detach<TechPurchaseEvent>(OnTechPurchase);
		EventManager.Detach<RatingChangedEvent>(OnRatingChanged);
		EventManager.Detach<BattleFlotillasEndedEvent>(OnBattleFlotillasEnded);
		EventManager.Detach<ClaimRewardsFriends>(OnClaimRewardsFriends);
		EventManager.Detach<DailyFreePurchasesEvent>(OnDailyFreePurchase);
	}

	/// <summary>
	/// Takes the achievements the server keeps for the player (the text <see cref="UploadFile"/> sent); with none
	/// there (a new player), the saved file stays and is uploaded. Then saves and sends AchievementsLoadedEvent.
	/// </summary>
	public void Load(string json)
	{
		var fromServer = string.IsNullOrEmpty(json) ? null : Parse(json);
		if (fromServer != null)
		{
			m_data = fromServer;
		}
		m_loaded = true;
		GetDaily();
		SaveFile();
		if (fromServer == null)
		{
			UploadFile();
		}
		EventManager.Send(new AchievementsLoadedEvent());
	}

	/// <summary>
	/// The value as an int; 0 when it is missing or not a number.
	/// </summary>
	public int Get(string key)
	{
		JToken token;
		if (!m_data.Values.TryGetValue(key, out token))
		{
			return 0;
		}
		switch (token.Type)
		{
			case JTokenType.Integer:
			case JTokenType.Float:
			case JTokenType.Boolean:
				return (int) token;
			default:
				int value;
				return int.TryParse(token.ToString(), out value) ? value : 0;
		}
	}

	/// <summary>
	/// Keeps the value in memory (SaveFile writes it); returns whether it changed.
	/// </summary>
	public bool Set<T>(string key, T value)
	{
		var token = value == null ? JValue.CreateNull() : JToken.FromObject(value);
		JToken old;
		var changed = !m_data.Values.TryGetValue(key, out old) || !JToken.DeepEquals(old, token);
		m_data.Values[key] = token;
		return changed;
	}

	public void SaveFile()
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(FilePath, JsonConvert.SerializeObject(m_data));
	}

	/// <summary>
	/// Sends the whole file to the server. Nothing is sent before the login has loaded the server's copy, which it
	/// would otherwise overwrite.
	/// </summary>
	public void UploadFile()
	{
		if (!m_loaded || ServerManager.Instance == null)
		{
			return;
		}
		var parameters = new Dictionary<string, string> { { "achievements", JsonConvert.SerializeObject(m_data) } };
		ServerManager.Instance.Send(new LegacyRequest(null, null, UploadUrlExtension, parameters));
	}

	/// <summary>
	/// Marks the start of play; only the first call counts.
	/// </summary>
	public void RegisterStartTime()
	{
		if (m_data.Values.ContainsKey(StartTimeKey))
		{
			return;
		}
		Set(StartTimeKey, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
		SaveFile();
	}

	/// <summary>
	/// Seconds since <see cref="RegisterStartTime"/>; 0 before it.
	/// </summary>
	public double TimeFromStart()
	{
		JToken start;
		if (!m_data.Values.TryGetValue(StartTimeKey, out start))
		{
			return 0;
		}
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds() - (long) start;
	}

	/// <summary>
	/// Whether the player has seen the newest unlocked ship: 0 when a new one waits to be seen.
	/// </summary>
	public void SetSeenShip(int seen)
	{
		Set(SeenShipKey, seen);
		SaveFile();
	}

	public bool IsUnlocked(string id)
	{
		return Get(UnlockedPrefix + id) != 0;
	}

	/// <summary>
	/// Unlocks a league's achievement once: saves, uploads, reports it and shows the toast.
	/// </summary>
	public void UnlockLeagueAchi(string id)
	{
		if (string.IsNullOrEmpty(id) || IsUnlocked(id))
		{
			return;
		}
		Set(UnlockedPrefix + id, 1);
		SaveFile();
		UploadFile();

		if (TrackerManager.Instance != null)
		{
			TrackerManager.Instance.SendEvent(TrackEventName.TE_AchievementUnlock, "Achievement", id);
		}

		var achievement = achievements.FirstOrDefault(a => a.id == id);
		if (achievement != null && m_achievementPopupPrefab != null)
		{
			var popup = Instantiate(m_achievementPopupPrefab, transform);
			popup.title = achievement.title;
			popup.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The highest rating the player has had.
	/// </summary>
	public int GetMaxRating()
	{
		return Get(MaxRatingKey);
	}

	/// <summary>
	/// Reads the daily counters into their fields, then sends RefreshDaily so the daily tasks draw them.
	/// </summary>
	public void GetDaily()
	{
		daily20Battles = Get(Daily20BattlesKey);
		daily10BattlesWin = Get(Daily10BattlesWinKey);
		dailyWins3 = Get(DailyWins3Key);
		dailyLosing = Get(DailyLosingKey);
		dailyClaimRewardsFriends = Get(DailyClaimRewardsFriendsKey);
		dailyFreePurchases = Get(DailyFreePurchasesKey);
		EventManager.Send(new RefreshDaily());
	}

	/// <summary>
	/// Zeroes the daily counters and the claimed flags of the daily quests (0 is the total reward). The daily quest
	/// data (the reset stamp) stays.
	/// </summary>
	public void ResetDaily()
	{
		Set(Daily20BattlesKey, 0);
		Set(Daily10BattlesWinKey, 0);
		Set(DailyWins3Key, 0);
		Set(DailyLosingKey, 0);
		Set(Daily2BattleFlotillasKey, 0);
		Set(DailyClaimRewardsFriendsKey, 0);
		Set(DailyFreePurchasesKey, 0);
		for (int i = 0; i < DailyQuestCount; i++)
		{
			Set(DailyQuestCompleteKey + i, 0);
		}
		GetDaily();
	}

	public void AddDailyQuestData(string key, string value)
	{
		m_data.DailyQuestData[key] = value;
	}

	/// <summary>
	/// Null when nothing is stored under the key.
	/// </summary>
	public string GetDailyQuestData(string key)
	{
		string value;
		return m_data.DailyQuestData.TryGetValue(key, out value) ? value : null;
	}

	private void Increment(string key)
	{
		Set(key, Get(key) + 1);
	}

	private void OnBattleEnded(BattleEndedEvent e)
	{
		Increment(Daily20BattlesKey);
		if (e.IsVictory)
		{
			Increment("BattlesWon");
			Increment(Daily10BattlesWinKey);
			if (Get(DailyWins3Key) < WinsInARow)
			{
				Increment(DailyWins3Key);
			}
		}
		else
		{
			Increment("BattlesLost");
			Increment(DailyLosingKey);
			if (Get(DailyWins3Key) < WinsInARow)
			{
				Set(DailyWins3Key, 0);
			}
		}
		GetDaily();
		SaveFile();
		UploadFile();
	}

	private void OnShipDestroyed(ShipDestroyedEvent e)
	{
		Increment("ShipsDestroyed");
		SaveFile();
	}

	private void OnTechPurchase(TechPurchaseEvent e)
	{
		if (!e.Success)
		{
			return;
		}
		Increment("TechsUnlocked");
		SaveFile();
	}

	/// <summary>
	/// Sent before PlayerData takes the new rating, so the league-up check that follows compares with the record.
	/// </summary>
	private void OnRatingChanged(RatingChangedEvent e)
	{
		if (e.Rating > GetMaxRating())
		{
			Set(MaxRatingKey, e.Rating);
			SaveFile();
		}
	}

	private void OnBattleFlotillasEnded(BattleFlotillasEndedEvent e)
	{
		Increment(Daily2BattleFlotillasKey);
		SaveFile();
	}

	private void OnClaimRewardsFriends(ClaimRewardsFriends e)
	{
		Increment(DailyClaimRewardsFriendsKey);
		GetDaily();
		SaveFile();
		UploadFile();
	}

	private void OnDailyFreePurchase(DailyFreePurchasesEvent e)
	{
		Increment(DailyFreePurchasesKey);
		GetDaily();
		SaveFile();
		UploadFile();
	}

	private static SavedData Parse(string json)
	{
		try
		{
			var data = JsonConvert.DeserializeObject<SavedData>(json);
			if (data != null)
			{
				data.Values = data.Values ?? new Dictionary<string, JToken>();
				data.DailyQuestData = data.DailyQuestData ?? new Dictionary<string, string>();
			}
			return data;
		}
		catch (JsonException ex)
		{
			Debug.LogWarning("Achievements: cannot read the achievements: " + ex.Message);
			return null;
		}
	}
}

/*
 * Decides when to ask for a game rating, using one PlayerPrefs key that holds the player level at
 * which the prompt was set aside; a stored 0 means never ask again. It also opens the store rating
 * page for the current platform.
 */
using UnityEngine;

public class RateGameService : Singleton<RateGameService>
{
	private int LastReachedLevelOnSetAside
	{
		get
		{
			if (PlayerPrefs.HasKey("LastReachedLevelOnSetAside"))
			{
				return PlayerPrefs.GetInt("LastReachedLevelOnSetAside");
			}
			return 0;
		}
	}

	private bool RateMeIsNoNeedAnymore
	{
		get
		{
			// A stored 0 is the permanent opt-out that SetRateGameIsNoNeedAnymore writes.
			return PlayerPrefs.HasKey("LastReachedLevelOnSetAside") && PlayerPrefs.GetInt("LastReachedLevelOnSetAside") == 0;
		}
	}

	public bool IsRateGameNeeded()
	{
		if (RateMeIsNoNeedAnymore)
		{
			return false;
		}
		int playerLevel = Singleton<Data.PlayerData>.Instance.PlayerLevel;
		int levelOffset = playerLevel - 2;
		// Never asks twice at the same set-aside level. With Stage2 = 10 and a step of 5, levels
		// above 10 qualify when level−2 is a multiple of 5, for example 12 and 17.
		return playerLevel != LastReachedLevelOnSetAside && (playerLevel == Data.CustomScriptableObject<Settings>.Instance.RateGamePlayerLevelStage1 || playerLevel == Data.CustomScriptableObject<Settings>.Instance.RateGamePlayerLevelStage2 || (playerLevel > Data.CustomScriptableObject<Settings>.Instance.RateGamePlayerLevelStage2 && levelOffset % Data.CustomScriptableObject<Settings>.Instance.RateGamePerPlayerLevelAfterStage2 == 0));
	}

	public void OpenRateUrl()
	{
		string url = string.Empty;
		// The Windows editor uses the Google Play link; any other platform leaves url empty, and
		// nothing opens.
		switch (Application.platform)
		{
		case RuntimePlatform.WindowsEditor:
			url = Data.CustomScriptableObject<Settings>.Instance.googlePlayRateURL;
			break;
		case RuntimePlatform.Android:
			url = Data.CustomScriptableObject<Settings>.Instance.googlePlayRateURL;
			break;
		case RuntimePlatform.IPhonePlayer:
			url = Data.CustomScriptableObject<Settings>.Instance.appStoreRateURL;
			break;
		}
		if (!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
	}

	public void SetRateGameIsNoNeedAnymore()
	{
		PlayerPrefs.SetInt("LastReachedLevelOnSetAside", 0);
	}

	public void SetRateGameIsSetAside()
	{
		PlayerPrefs.SetInt("LastReachedLevelOnSetAside", Singleton<Data.PlayerData>.Instance.PlayerLevel);
	}
}

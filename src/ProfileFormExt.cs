/*
 * Fills a player profile panel with name, title, character sprite, league name, progress bar and
 * icon, plus a multiline localized stats text. UpdateStats does all the work, reading the
 * Data.PlayerData, Settings and Achievements singletons. It runs on every OnEnable and again
 * whenever a LocalizeTextsEvent arrives, so the labels follow the active language. The handler is
 * attached in Awake and detached in OnDestroy, so the subscription lasts as long as the component.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Localizer = Utils.Localization.Localizer;

public class ProfileFormExt : MonoBehaviour
{
	[SerializeField]
	private Text m_playerName;
	[SerializeField]
	private Text m_playerTitle;
	[SerializeField]
	private Image m_character;
	[SerializeField]
	private Sprite m_maleSprite;
	[SerializeField]
	private Sprite m_femaleSprite;
	
	[SerializeField]
	private Text m_text;

	/// <summary>
	/// Row templates where {0} is the localized label and {1} the value; the double form adds {2}
	/// for the next-level XP threshold.
	/// </summary>
	[SerializeField]
	private string profileStringFormat = "{0} : {1}\n";
	[SerializeField]
	private string profileDoubleStringFormat = "{0} : {1} / {2}\n";

	[SerializeField]
	private Text m_leagueName;

	[SerializeField]
	private Image m_leagueProgress;

	[SerializeField]
	private Image m_leagueIcon;

	[SerializeField]
	private ProfileFormLocales locales;

	private void OnEnable()
	{
		UpdateStats();
	}

	private void Awake()
	{
		EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
	}

	private void OnDestroy()
	{
		EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
	}

	private void OnLocaleChanged(Localizer.LocalizeTextsEvent e)
	{
		UpdateStats();
	}

	private void UpdateStats()
	{
		m_playerTitle.text = Data.PlayerData.Instance.Title;
		m_playerName.text = Data.PlayerData.Instance.Nickname;

		Data.LeagueData NextLeague = null;
		Data.LeagueData CurrentLeague = null;

		int CurrentLeagueIndex = -1;

		//C: iterate leagues in inverted order. Find current and next. next can stay null if current has index 0;
		for (int i = Data.PlayerData.Instance.Leagues.Count - 1; i >= 0; --i)
		{
			// Scanning from the end, each league still above the rating overwrites NextLeague, so
			// with ascending minRatings 0, 100, 300 and rating 150, index 2 becomes NextLeague and
			// index 1 becomes current.
			if (Data.PlayerData.Instance.Leagues[i].minRating > Data.PlayerData.Instance.Rating)
			{
				NextLeague = Data.PlayerData.Instance.Leagues[i];
				continue;
			}

			CurrentLeagueIndex = i;
			CurrentLeague = Data.PlayerData.Instance.Leagues[i];
			break;
		}

		m_leagueName.text = Localizer.Instance.Convert(CurrentLeague.name);

		/*** Character design ***/
		if (Data.PlayerData.Instance.Gender != Data.Genders.Unselected)
		{
			//C: Set image sprite
			m_character.sprite = GetProgressionSprite(Data.PlayerData.Instance.Gender);

			//C: Preserve original height-width ratio. Otherwise sprites may look weird
			m_character.SetNativeSize();
		}

		/*** Leagues ***/
		if (NextLeague == null)
		{
			// No league is above the rating, so the player is in the top league and the bar is
			// shown empty.
			m_leagueProgress.fillAmount = 0f;
		}
		else
		{
			// The float cast keeps the ratio fractional; in the example (150 - 100) / (300 - 100)
			// gives a fill of 0.25.
			float Progress = (float)(Data.PlayerData.Instance.Rating - CurrentLeague.minRating) / (NextLeague.minRating - CurrentLeague.minRating);
			m_leagueProgress.fillAmount = Progress;
		}

		if (CurrentLeagueIndex != -1)
		{
			// leagueLogos is read at the same position as Leagues, so both lists must stay
			// aligned.
			m_leagueIcon.sprite = Resources.Load<Sprite>("LeagueLogos/" + Data.CustomScriptableObject<Settings>.Instance.leagueLogos[CurrentLeagueIndex]);
		}

		/*** Stats ***/

		long NextLevelThreshold = Data.CustomScriptableObject<Settings>.Instance.GetXPRequirementForLevel(Data.PlayerData.Instance.PlayerLevel + 1);
		// The stats text takes its league from GetLeagueForRating, while the header name and icon
		// use the league found by the loop above.
		Data.LeagueData CorrectLeague = Data.PlayerData.Instance.GetLeagueForRating(Data.PlayerData.Instance.Rating);
		
		StringBuilder Builder = new StringBuilder ();
		// The order of these appends sets the on-screen row order; each label is a locales key
		// passed through Localizer.Convert.
		Builder.Append(string.Format (profileStringFormat, Localizer.Instance.Convert(locales.levelId), Data.PlayerData.Instance.PlayerLevel));
		Builder.Append(string.Format (profileStringFormat, Localizer.Instance.Convert(locales.victoriesId), Achievements.Instance.Get ("BattlesWon")));
		Builder.Append(string.Format (profileStringFormat, Localizer.Instance.Convert (locales.leagueId), Localizer.Instance.Convert (CorrectLeague.name)));
		Builder.Append(string.Format (profileStringFormat, Localizer.Instance.Convert (locales.ratingId), Data.PlayerData.Instance.Rating));
		Builder.Append(string.Format (profileDoubleStringFormat, Localizer.Instance.Convert (locales.experienceId), Data.PlayerData.Instance.PlayerExperience, NextLevelThreshold));
		Builder.Append(string.Format (profileStringFormat, Localizer.Instance.Convert (locales.defeatsId), Achievements.Instance.Get ("BattlesLost")));
		Builder.Append(string.Format (profileStringFormat, Localizer.Instance.Convert (locales.techsUnlockedId), Achievements.Instance.Get ("TechsUnlocked")));
		Builder.Append(string.Format (profileStringFormat, Localizer.Instance.Convert (locales.shipsDestroyedId), Achievements.Instance.Get ("ShipsDestroyed")));
		m_text.text = Builder.ToString ();
	}

	private Sprite GetProgressionSprite(Data.Genders gender)
	{
		// Any gender other than Female maps to the male sprite.
		return gender == Data.Genders.Female ? m_femaleSprite : m_maleSprite;
	}

	/// <summary>
	/// Serializable so the localization keys can be edited in the inspector; the defaults are the
	/// keys that Convert receives.
	/// </summary>
	[Serializable]
	private class ProfileFormLocales
	{
		public string levelId = "%LEVEL%";
		public string experienceId = "%EXPERIENCE%";
		public string ratingId = "%RATING%";
		public string leagueId = "%LEAGUE%";
		public string victoriesId = "%VICTORIES%";
		public string defeatsId = "%DEFEATS%";
		public string techsUnlockedId = "%TECHS_UNLOCKED%";
		public string shipsDestroyedId = "%SHIPS_DESTROYED%";
	}
}

/// <summary>
/// Game-level analytics calls, handed on to the trackers of <see cref="TrackerManager"/> where a tracked event exists.
/// </summary>
public class AnalyticsManager : BehaviourSingleton<AnalyticsManager>
{
	public void TrackTutorial(FirstTimeFlow.FlowState state)
	{
		DebugWrapper.Log("analytics: tutorial " + state);
	}

	public void TrackLevelUp()
	{
		TrackerManager.Instance.SendEvent(TrackEventName.TE_LevelUp);
	}

	public void TrackLeagueIncrease(string league)
	{
		// Not "League": the trackers' required data holds that key already (the league of the new rating).
		TrackerManager.Instance.SendEvent(TrackEventName.TE_LeagueUp, "NewLeague", BehaviourSingleton<Utils.Localization.Localizer>.Instance.ConvertLang(league, "english"));
	}

	public void TrackFacebookLogin(string place)
	{
		TrackerManager.Instance.SendEvent(TrackEventName.TE_FacebookConnect, "Place", place);
	}

	public void TrackFacebookShare(string league)
	{
		DebugWrapper.Log("analytics: facebook share " + league);
	}

	public void TrackExpertView(bool enabled)
	{
		DebugWrapper.Log("analytics: expert view " + enabled);
	}

	public void TrackBattleEnd(string ship, bool win, int rerolls)
	{
		DebugWrapper.Log("analytics: battle end " + ship + (win ? " won" : " lost") + ", rerolls " + rerolls);
	}

	public void TrackCurrencyUse(string reason, int hard, int soft, string item)
	{
		DebugWrapper.Log("analytics: " + reason + " hard " + hard + " soft " + soft + " " + item);
	}
}

/*
 * Fans tracking events out to every BaseTracker found among its children, each getting one shared
 * attribute dictionary. An event carries optional attributes followed by the standard player
 * fields that PrepareRequiredData adds just before sending. Events are sent at once through
 * SendEvent or built in steps with PrepareEvent, AddEventAttribute and FlushPreparedEvent. The
 * steps share reqDict, so a SendEvent between PrepareEvent and the flush clears attributes already
 * added.
 */
using System.Collections.Generic;

public class TrackerManager : BehaviourSingleton<TrackerManager>
{
	private List<BaseTracker> trackers = new List<BaseTracker>();
	private Dictionary<string, TrackValue> reqDict = new Dictionary<string, TrackValue>();

	private TrackEventName preparedEvent;
	void Start()
	{
		// Trackers are initialised in child order, and the game start event is sent only after all
		// of them have been collected.
		BaseTracker[] trackersArray = GetComponentsInChildren<BaseTracker>();
		
		foreach(BaseTracker tracker in trackersArray)
		{
			tracker.Init();
			trackers.Add(tracker);
		}

		BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_GameStart);
	}
	
	private void PrepareRequiredData()
	{
		// Dictionary.Add throws on an existing key, so a caller attribute named Level, Credits,
		// Celestium, Ships, League, Techs or Nickname makes the send fail.
		reqDict.Add("Level", new TrackValue(Singleton<Data.PlayerData>.Instance.PlayerLevel));
		reqDict.Add("Credits", new TrackValue(Singleton<Data.PlayerData>.Instance.SoftCurrency));
		reqDict.Add("Celestium", new TrackValue(Singleton<Data.PlayerData>.Instance.HardCurrency));
		reqDict.Add("Ships", new TrackValue(BehaviourSingleton<Shipyard>.Instance.GetActualShipsCount()));
		// Stays as this text when no league matches the player's rating.
		string league_name = "error language";
		Data.LeagueData league = Singleton<Data.PlayerData>.Instance.GetLeagueForRating(Singleton<Data.PlayerData>.Instance.Rating);
		if( league != null )
		{
			league_name = BehaviourSingleton<Utils.Localization.Localizer>.Instance.ConvertLang(league.name, "english");
		}
		reqDict.Add("League", new TrackValue(league_name));
		reqDict.Add("Techs", new TrackValue(Singleton<Data.PlayerData>.Instance.TechUnlocks.Count));
		reqDict.Add("Nickname", new TrackValue(Singleton<Data.PlayerData>.Instance.Nickname));
	}
	
	private void ProcessEvent(TrackEventName eventId)
	{
		foreach(BaseTracker tracker in trackers)
		{
			tracker.SendEvent(eventId, reqDict);
		}
	}

	private void DefaultSendEvent(TrackEventName eventId)
	{
		PrepareRequiredData();
		ProcessEvent(eventId);
	}
	
	public void SendEvent(TrackEventName eventId)
	{
		reqDict.Clear();
		DefaultSendEvent(eventId);
	}

	public void SendEvent(TrackEventName eventId, string attr_name, int value)
	{
		reqDict.Clear();
		
		reqDict.Add(attr_name, new TrackValue(value));

		DefaultSendEvent(eventId);
	}
	
	public void SendEvent(TrackEventName eventId, string attr_name, string value)
	{
		reqDict.Clear();
		
		reqDict.Add(attr_name, new TrackValue(value));
		
		DefaultSendEvent(eventId);
	}

	//prepared events

	public void PrepareEvent(TrackEventName eventId)
	{
		reqDict.Clear();
		preparedEvent = eventId;
	}

	public void AddEventAttribute(string name, int value)
	{
		reqDict.Add(name, new TrackValue(value));

	}

	public void AddEventAttribute(string name, float value)
	{
		reqDict.Add(name, new TrackValue(value));
		
	}

	public void AddEventAttribute(string name, string value)
	{
		reqDict.Add(name, new TrackValue(value));
		
	}

	public void FlushPreparedEvent()
	{
		// TE_TERMINATOR marks that no event is pending, so a second flush without a new
		// PrepareEvent sends nothing.
		if(preparedEvent != TrackEventName.TE_TERMINATOR)
		{
			DefaultSendEvent(preparedEvent);
			preparedEvent = TrackEventName.TE_TERMINATOR;
		}

	}
}

/*
 * Event types for EventManager: three carry no data and act as signals, while ShipTrialDataEvent
 * carries a ShipTrialData sequence set once in its constructor.
 */
using System.Collections.Generic;

public class BattleFlotillasEndedEvent : EventManager.IEvent
{
}

public class ClaimRewardsFriends : EventManager.IEvent
{
}

public class DailyFreePurchasesEvent : EventManager.IEvent
{
}

#region shiptrial
public class ShipTrialDataEvent : EventManager.IEvent
{
	public IEnumerable<Data.ShipTrial.ShipTrialData> Data { get; }
	
	public ShipTrialDataEvent(IEnumerable<Data.ShipTrial.ShipTrialData> data)
	{
		Data = data;
	}
}
#endregion

/// <summary>
/// Data-free EventManager signals for redrawing daily tasks and for starting a new daily period.
/// </summary>
public class RefreshDaily : EventManager.IEvent
{
}

public class ResetDaily : EventManager.IEvent
{
}

/// <summary>
/// Event whose Success flag reports how the login it is sent for ended.
/// </summary>
public class FBLoginEvent : EventManager.IEvent
{
    public bool Success;
}

namespace Cheats
{
    /// <summary>
    /// Sent once the server has applied a cheat and the player's data holds the new values.
    /// </summary>
    public class CheatCompleteEvent : EventManager.IEvent
    {
    }
}

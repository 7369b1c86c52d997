public partial class EventManager
{
    /// <summary>
    ///     The marker that every event sent through the bus carries.
    /// </summary>
    public interface IEvent
    {
    }
}

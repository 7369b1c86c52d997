/// <summary>
/// Sent for every explosion the effect manager is asked for, shown or not.
/// </summary>
public class ExplosionOccurredEvent : EventManager.IEvent
{
    public float explosionRadius;
}

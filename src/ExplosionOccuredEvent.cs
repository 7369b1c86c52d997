/// <summary>
/// Sent for every explosion the effect manager is asked for, shown or not.
/// </summary>
public class ExplosionOccuredEvent : EventManager.IEvent
{
    public float explosionRadius;
}

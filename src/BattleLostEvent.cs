/// <summary>
/// Event for a lost battle, carrying only its ShipDiff value.
/// </summary>
public class BattleLostEvent : EventManager.IEvent
{
    public int ShipDiff;
}

/// <summary>
/// Event for a won battle, carrying its Duration, EnemyCount and ShipDiff.
/// </summary>
public class BattleWonEvent : EventManager.IEvent
{
    public float Duration;
    public int EnemyCount;
    public int ShipDiff;
}

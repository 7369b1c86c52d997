/// <summary>
/// Sent when the opponent is settled (reroll screen, mission preparation or the tutorial); BattleManager then
/// loads the battle scene with both fleets.
/// </summary>
public class StartBattleEvent : EventManager.IEvent
{
    public SlotData PlayerData;

    public SlotData EnemyData;

    /// <summary>
    /// Paid, free and ad rerolls made on the reroll screen before this battle.
    /// </summary>
    public int Rerolls;

    public bool IsCampaign;
}

/// <summary>
/// The game's scenes; each value is the scene's name.
/// </summary>
public enum SceneName
{
    LoadShipyard,
    PlayerMenu,
    NamePrompt,
    RerollScene,
    BattleScene,
    PrepareMission,
    BlackMarket
}

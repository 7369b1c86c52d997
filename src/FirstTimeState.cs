/// <summary>
/// Tutorial state names that another version of the game used (FirstTimeState.X, FlowState.X), mapped onto the live
/// FirstTimeFlow.FlowState.
/// </summary>
public static class FirstTimeState
{
    public const FirstTimeFlow.FlowState FirstBattle = FirstTimeFlow.FlowState.Battle1;
    public const FirstTimeFlow.FlowState Reforge = FirstTimeFlow.FlowState.Build3;

    /// <summary>
    /// The first state whose battles are real: the tutorial's three battles (Battle1-3) use its fixed enemies.
    /// </summary>
    public const FirstTimeFlow.FlowState StartingBattle = FirstTimeFlow.FlowState.Nickname;

    /// <summary>
    /// The tutorial's battles are over.
    /// </summary>
    public const FirstTimeFlow.FlowState TrainingFinished = FirstTimeFlow.FlowState.Nickname;
}

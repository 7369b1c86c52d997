using System;

/// <summary>
/// Time counter counts how much time the player has played the game.
/// </summary>
public class TimeCounter : Singleton<TimeCounter>
{
    private DateTime m_startDate;
    private const string FMT = "O";

    /// <summary>
    /// How much time (in minutes) the player has played the game from start.
    /// </summary>
    public double timeFromStart
    {
        get
        {
            // Divides a seconds total by 60 to get minutes; 150 seconds becomes 2.5.
            return BehaviourSingleton<Achievements>.Instance.TimeFromStart() / 60;
        }
    }
}

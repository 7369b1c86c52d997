namespace Cheats
{
    /// <summary>
    /// What a cheat changes on the player's profile (ServerManager.Cheat adds a signed amount to it).
    /// </summary>
    public enum CheatType
    {
        Soft,
        Hard,
        Level
    }
}

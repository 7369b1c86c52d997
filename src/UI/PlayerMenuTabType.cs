using System;

namespace UI
{
    /// <summary>
    /// The tabs of the player menu; a flag set, so that one menu button can stand for several tabs.
    /// </summary>
    [Flags]
    public enum PlayerMenuTabType
    {
        None = 0,
        Shipyard = 1,
        Tech = 2,
        FFA = 4,
        Social = 8,
        Campaign = 16,
        Profile = 32,
        Options = 64
    }
}

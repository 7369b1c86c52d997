/*
 * Plain data holding XP and hard reward amounts, a cooldown value, a destroyedByPlayer list and
 * replay entries, each entry with a nickname, a target and ships flagged as commander or alive.
 */
using System.Collections.Generic;

public class FFADataTorlevik
{
    public class FFAShips
    {
        public bool commander;
        public bool alive;
        public string ship;
    }
    
    public class FFAReplayTorlevik
    {
        public string nickname;
        public string target;
        public List<FFAShips> ships;
    }
    
    public int xpReward;
    public int hardReward;
    public int ffaCD;
    public List<string> destroyedByPlayer;
    public List<FFAReplayTorlevik> replay;
}

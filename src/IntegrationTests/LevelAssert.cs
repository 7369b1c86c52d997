/*
 * Checks that the player's level equals a given number, reading the level only when the assert
 * runs.
 */
using Data;

namespace IntegrationTests
{
    public class LevelAssert : EqualAssert
    {
        public LevelAssert(int expectedLevel) : base(expectedLevel, 
            () => PlayerData.Instance.PlayerLevel )
        {
        }
    }
}

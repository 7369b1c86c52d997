/*
 * String keys, named for PlayerPrefs, for premium status and last level.
 */
namespace Data
{
    public class PlayerPrefsConsts
    {
        public const string IsPremiumPrefsKey = "IsPremium";
        public const string LastReachedLevelOnSetAsidePrefsKey = "LastReachedLevelOnSetAside";
    }
}

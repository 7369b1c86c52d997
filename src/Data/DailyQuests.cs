/*
 * Holds daily quest settings keyed by id, each with a list of level-banded rewards, and picks the
 * reward for a given id and level.
 */
using System.Linq;
using System.Collections.Generic;
using Data;

namespace Data
{
    [System.Serializable]
    public class DailyQuestsSettings
    {
        [Newtonsoft.Json.JsonProperty("dailyId")]
        public string DailyId;

        [Newtonsoft.Json.JsonProperty("questSizeReward")]
        public List<DailyQuestSizeReward> questSizeReward;
    }

    [System.Serializable]
    public class DailyQuests
    {
        public DailyQuests(IEnumerable<DailyQuestsSettings> quests)
        {
            dailyQuests = new List<DailyQuestsSettings>(quests);
        }

        [Newtonsoft.Json.JsonProperty("dailyQuest")]
        public List<DailyQuestsSettings> dailyQuests;

        public DailyQuestSizeReward GetDailyQuestsSizeReward(string id, int lvl)
        {
            var list = dailyQuests.FirstOrDefault(x => x.DailyId == id).questSizeReward;

            // Takes the first band whose MaxLevel is above lvl, so list order matters: with bands
            // 10 and 20, lvl 15 picks the 20 band and lvl 25 falls back to the last entry.
            var reward = list.FirstOrDefault(x => x.MaxLevel > lvl);

            return reward ?? list.Last();
        }
    }
}

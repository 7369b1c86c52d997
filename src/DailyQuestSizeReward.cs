/*
 * JSON-mapped reward row: a maximum level with hard, soft and XP reward amounts.
 */
using Data;
using Data.Reward;
using Newtonsoft.Json;

[System.Serializable]
public class DailyQuestSizeReward
{
    [JsonProperty("maxLevel")]
    public int MaxLevel;
    [JsonProperty("rewardHard")]
    public int RewardHard;
    [JsonProperty("rewardSoft")]
    public int RewardSoft;
    [JsonProperty("xp")]
    public int XP;
}

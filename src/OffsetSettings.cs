/*
 * Serializable settings that pair an offset and its cap with conditions such as a level range,
 * battles, premium and days since last login, plus a Trigger value.
 */
using Data;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class OffsetSettings
{
    public enum Trigger
    {
        Login,
        BuySp,
        BattleEnd
    }
    public int offset;
    public int maxOffset;
    /// <summary>
    /// JSON skips the enum itself and writes its name through TriggerStr under the "trigger" key,
    /// so BattleEnd is written as "BattleEnd".
    /// </summary>
    [JsonIgnore]
    public Trigger trigger;
    
    public int minLevel;
    public int maxLevel;
    public int battles;
    public bool premium;
    public int daysFromLastLogin;
    [JsonProperty("trigger")]
    [HideInInspector]
    public string TriggerStr => trigger.ToString();
}

/*
 * Settings for a reward hex, whose currencies and experience CampaignService sums over the rewards
 * not yet taken.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Data;

namespace Campaign.Settings
{
    [Serializable]
    public class CampaignRewardSettings : CampaignHexSettings
    {
        [JsonProperty("softCurrency")]
        public int SoftCurrency;
        
        [JsonProperty("hardCurrency")]
        public int HardCurrency;

        [JsonProperty("experience")]
        public int Experience;

        /// <summary>
        /// Null or empty means no module; GetFirstModuleInRewards skips such rewards.
        /// </summary>
        [JsonProperty("pilotPartId")] public string PilotPartId;

        [JsonProperty("mission")]
        public string MissionId { get; set; }
    
        public CampaignRewardSettings(string id, Vector2 coords): base(coords)
        {
            Id = id;
        }
    }
}

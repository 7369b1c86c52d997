/*
 * Settings for a mission hex; EnemyData holds the JSON that CampaignService.GetSlotData turns into
 * the enemy's SlotData.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Campaign.Settings
{
    [Serializable]
    public class CampaignMissionSettings : CampaignHexSettings
    {
        [JsonProperty("enemyData")]
        public string EnemyData;

        [JsonProperty("recommendedLevel")]
        public int RecommendedLevel;
        
        /// <summary>
        /// Starts empty, so a mission read without phrases gives an empty list.
        /// </summary>
        [JsonProperty("phrases")]
        public List<PhraseSettings> Phrases = new List<PhraseSettings>();
        
        public CampaignMissionSettings(string id, Vector2 coords): base(coords)
        {
            Id = id;
        }
    }
}

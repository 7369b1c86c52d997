/*
 * Plain JSON settings for rewarded videos: a level cap, a selestium amount, a cooldown in minutes
 * and an attempt count, with no logic of its own.
 */
using Essentials;
using Newtonsoft.Json;
using Services;
using Services.ProfileService.CampaignService;
using System;
using UnityEngine;

namespace Data
{
    [System.Serializable]
    public class RewardedVideoSettings
    {
        [Newtonsoft.Json.JsonProperty("maxLevel")]
        public int MaxLevel;

        [Newtonsoft.Json.JsonProperty("selestium")]
        public int Selestium;

        [Newtonsoft.Json.JsonProperty("coolDownMinutes")]
        public int CoolDownMinutes;

        [Newtonsoft.Json.JsonProperty("attemptsCount")]
        public int AttemptsCount;
    }
}

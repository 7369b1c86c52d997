/*
 * Defines free offers and the player's record of them. JSON settings give each offer's level
 * range, login delay, ship, modules, chest and push text. Per-player data lists which offers were
 * taken plus chest state. GetFreeOffer looks up an offer's settings by id.
 */
using Data.StarterPack;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Data.FreeOffers
{
    [Serializable]
    public class FreeOfferData
    {
        [JsonProperty("id")]
        public string Id { get; }

        [JsonProperty("taken")]
        public bool Taken { get; set; }

        /// <summary>
        /// This constructor is the only place Id is set, and with no parameterless constructor
        /// Json.NET passes the "id" value through it when deserializing.
        /// </summary>
        public FreeOfferData(string id)
        {
            Id = id;
        }
    }

    [Serializable]
    public class FreeOfferSettings
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("premium")]
        public bool Premium;

        [JsonProperty("showButtonLevel")]
        public int ShowButtonLevel;

        [JsonProperty("playerMinLevel")]
        public int PlayerMinLevel;

        [JsonProperty("playerMaxLevel")]
        public int PlayerMaxLevel;

        [JsonProperty("lastLoginDelay")]
        public int LastLoginDelay;

        [JsonProperty("shipId")]
        public string ShipId;

        /// <summary>
        /// Starts empty so ModulesExists has a list to count when JSON leaves the field out.
        /// </summary>
        [JsonProperty("moduleIds")]
        public List<string> ModuleIds = new List<string>();

        [JsonProperty("chest")]
        public ChestSettings Chest;

        [JsonProperty("pushText")]
        public string PushText;

        /// <summary>
        /// A null or empty ShipId means no ship.
        /// </summary>
        [JsonIgnore]
        public bool ShipExists { get => !string.IsNullOrEmpty(ShipId); }

        [JsonIgnore]
        public bool ModulesExists { get => ModuleIds.Count > 0; }

        /// <summary>
        /// A chest counts only when it is present with a positive Duration, so a zero-duration
        /// chest is treated as no chest.
        /// </summary>
        [JsonIgnore]
        public bool ChestExists { get => Chest != null && Chest.Duration > 0; }
    }

    [Serializable]
    public class FreeOffersData
    {
        [JsonProperty("freeOffers")]
        public List<FreeOfferData> FreeOffers = new List<FreeOfferData>();

        [JsonProperty("chests")]
        public List<ChestData> Chests = new List<ChestData>();
    }

    [Serializable]
    public class FreeOffersSettings
    {
        [JsonProperty("freeOffers")]
        public List<FreeOfferSettings> FreeOffers = new List<FreeOfferSettings>();
        
        public FreeOfferSettings GetFreeOffer(string id)
        {
            // Returns null when no offer has the id; with duplicate ids the first in list order
            // wins.
            return FreeOffers.FirstOrDefault(x => x.Id == id);
        }
    }
}

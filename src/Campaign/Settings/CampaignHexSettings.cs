/*
 * Base settings for a map hex: an id, an icon id and a column-row position, read from the named
 * JSON keys.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Data;

namespace Campaign.Settings
{
    [Serializable]
    public class CampaignHexSettings
    {
        [JsonProperty("id")]
        public string Id;
        
        [JsonProperty("iconId")]
        public string IconId;

        [JsonProperty("column")]
        public int Column;
        
        [JsonProperty("row")]
        public int Row;
        
        /// <summary>
        /// Float coordinates are truncated toward zero, e.g. (1.7, -0.5) gives column 1, row 0.
        /// </summary>
        protected CampaignHexSettings (Vector2 coords)
        {
            Column = (int)coords.x;
            Row = (int)coords.y;
        }
        
        public HexCoord GetCoord()
        {
            return new HexCoord(Column, Row);
        }
    }
}

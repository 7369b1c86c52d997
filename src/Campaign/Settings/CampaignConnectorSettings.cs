/*
 * Describes a connector hex on the campaign map and works out the two neighbouring hexes it links
 * from its shape and rotation. Straight pieces join opposite offsets, curved pieces two
 * non-opposite ones, and the chosen offsets are added to the connector's own Column and Row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Campaign;
using Newtonsoft.Json;
using UnityEngine;

namespace Campaign.Settings
{
    [Serializable]
    public class CampaignConnectorSettings : CampaignHexSettings
    {
        [JsonProperty("straight")]
        public bool IsStraight;

        [JsonProperty("withLock")]
        public bool WithLock;

        [JsonProperty("rotation")]
        public int Rotation;

        [JsonProperty("mission")]
        public string MissionId { get; set; }
    
        /// <summary>
        /// Rotation keeps its default of 0 and Id is not set here.
        /// </summary>
        public CampaignConnectorSettings(Vector2 coords, bool withLock, bool isStraight): 
            base(coords)
        {
            WithLock = withLock;
            IsStraight = isStraight;
        }

        /// <summary>
        /// Example: a straight piece with rotation 1 at column 2, row 3 links (2, 4) and (2, 2).
        /// </summary>
        public List<HexCoord> GetConnectedHexes()
        {
            var offsets = IsStraight ? OffsetsForStraight() : OffsetsForCurved();
            return offsets.Select(offset => offset + new HexCoord(Column, Row)).ToList();
        }

        private List<HexCoord> OffsetsForStraight()
        {
            // Rotation wraps every 6 steps; a straight piece looks the same after 3 steps, so
            // opposite rotations share offsets.
            switch (Rotation % 6)
            {
                case 0:
                case 3:
                    return new List<HexCoord> {new HexCoord(-1, 0), new HexCoord(1, 0)};
            
                case 1:
                case 4:
                    return new List<HexCoord> {new HexCoord(0, 1), new HexCoord(0, -1)};
            
                case 2:
                case 5:
                    return new List<HexCoord> {new HexCoord(-1, 1), new HexCoord(1, -1)};
            
                // The C# remainder keeps the sign, so a negative Rotation such as -1 gives -1 and
                // lands here.
                default:
                    throw new Exception("wrong rotation: " + Rotation);
            }
        }

        /// <summary>
        /// Unlike straight pieces, each of the six rotations gives its own pair; a negative
        /// Rotation throws in the same way.
        /// </summary>
        private List<HexCoord> OffsetsForCurved()
        {
            switch (Rotation % 6)
            {
                case 0:
                    return new List<HexCoord> { new HexCoord(-1, 1), new HexCoord(1, 0) };
                
                case 1:
                    return new List<HexCoord> { new HexCoord(0, 1), new HexCoord(-1, 0) };
                
                case 2:
                    return new List<HexCoord> { new HexCoord(-1, 1), new HexCoord(0, -1) };
                
                case 3:
                    return new List<HexCoord> { new HexCoord(-1, 0), new HexCoord(1, -1) };
                
                case 4:
                    return new List<HexCoord> { new HexCoord(1, 0), new HexCoord(0, -1) };
                
                case 5:
                    return new List<HexCoord> { new HexCoord(0, 1), new HexCoord(1, -1) };
                
                default:
                    throw new Exception("wrong rotation: " + Rotation);
            }
        }
    }
}

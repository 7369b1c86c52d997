/*
 * Holds three boolean switches read from JSON, keyed by the names of shipyard lighting options.
 */
using System;
using Newtonsoft.Json;

namespace Data
{
	[Serializable]
	public class GraphicsSwitchSettings
	{
		[JsonProperty("hangarLightAtShipyard")]
		public bool HangarLightAtShipyard;

		[JsonProperty("prettyLight1AtShipyard")]
		public bool PrettyLight1AtShipyard;

		[JsonProperty("prettyLight2AtShipyard")]
		public bool PrettyLight2AtShipyard;
	}
}

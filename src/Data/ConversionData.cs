using Newtonsoft.Json;

namespace Data
{
	/// <summary>
	/// The install attribution kept with the player's profile; Status is the attribution's status, such as "Organic"
	/// or "Non-organic", which placements and offers read as the traffic type.
	/// </summary>
	public class ConversionData
	{
		[JsonProperty("af_status")]
		public string Status;
	}
}

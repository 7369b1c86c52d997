/*
 * One line of dialogue: a text key and a portrait, whose image id adds "_head", so "x" becomes
 * "x_head".
 */
using Newtonsoft.Json;

namespace Campaign.Settings
{
	[System.Serializable]
	public class PhraseSettings
	{
		[JsonProperty ("textId")]
		public string TextId;

		[JsonProperty ("portraitId")]
		public string PortraitId;

		[JsonIgnore]
		public string PortraitImageId
		{
			get { return string.Format ("{0}_head", PortraitId); }
		}
	}
}

/*
 * Holds the texts of a terms-of-use prompt read from JSON: a title, a message, a confirm text and
 * a show text.
 */
using System;
using Newtonsoft.Json;

namespace Data
{
	[Serializable]
	public class TermsOfUse
	{
		[JsonProperty("Title")]
		public string Title;

		[JsonProperty("Message")]
		public string Message;

		[JsonProperty("Confirm")]
		public string ConfirmText;

		[JsonProperty("Show")]
		public string ShowMeText;
	}
}

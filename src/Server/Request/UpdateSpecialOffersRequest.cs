/*
 * Asks for the current special offers, optionally for one deep link, and hands the parsed list to
 * the callback.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Server.Request
{
	public class UpdateSpecialOffersRequest : BaseRequest
	{
		private readonly Action<List<SpecialOfferDataResponse>> _onSuccess;

		public UpdateSpecialOffersRequest(Action<List<SpecialOfferDataResponse>> onSuccess, string deeplinkId = null)
		{
			_onSuccess = onSuccess;
			// Null becomes an empty string, so the key is always sent.
			Parameters["deeplinkId"] = deeplinkId ?? "";
		}

		public override string UrlExtension { get { return "UpdateStarterPacks"; } }

		public override void OnComplete(string result)
		{
			var dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);
			// Nothing is called when success is false. The nested list is turned back into JSON
			// text and parsed as offers.
			if ((bool)dict["success"])
			{
				var starterPackDataResponse = JsonConvert.DeserializeObject<List<SpecialOfferDataResponse>>(dict["starterPackDataResponses"].ToString());
				_onSuccess(starterPackDataResponse);
			}
		}

		public override void OnError(string error){ }
	}
}

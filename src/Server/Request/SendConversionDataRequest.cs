/*
 * Sends one string under the key data and, on success, runs the optional callback without the
 * response text. Errors are ignored.
 */
using System;

namespace Server.Request
{
	public class SendConversionDataRequest : BaseRequest
	{
		private readonly Action _completeCallback;

		public SendConversionDataRequest(string data, Action completeCallback = null)
		{
			_completeCallback = completeCallback;
			Parameters["data"] = data;
		}

		public override string UrlExtension { get { return "SendConversionData"; } }

		public override void OnComplete(string data)
		{
			if (_completeCallback != null)
			{
				_completeCallback();
			}
		}

		public override void OnError(string error)
		{
		}
	}
}

/*
 * A general request whose endpoint, parameters and result handlers all come from the caller, which
 * receives the raw response text or error unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Server.Request
{
	public sealed class LegacyRequest : BaseRequest
	{
		private readonly Action<string> _onComplete;
		private readonly Action<string> _onError;

		public LegacyRequest(Action<string> onComplete, Action<string> onError, string urlExtension, IDictionary<string, string> parameters = null)
		{
			_onComplete = onComplete;
			_onError = onError;
			UrlExtension = urlExtension;
			// The pairs are copied in, so later changes to the caller's map are not seen.
			if (parameters != null)
			{
				AddParameters(parameters);
			}
		}

		public override string UrlExtension { get; }

		public override void OnComplete(string result)
		{
			if (_onComplete != null)
			{
				_onComplete(result);
			}
		}

		public override void OnError(string error)
		{
			if (_onError != null)
			{
				_onError(error);
			}
			else
			{
				// Without an error handler the failure is only logged, never thrown.
				Debug.LogWarning(string.Format("Request {0} finished with error! errorCode: {1}", UrlExtension, error));
			}

		}
	}
}

/*
 * A parameterless version check that runs the given action when the server answers and ignores
 * errors.
 */
using System;

namespace Server.Request
{
	public class CheckVersionRequest : BaseRequest
	{
		private readonly Action _onSuccess;

		public CheckVersionRequest(Action onSuccess)
		{
			_onSuccess = onSuccess;
		}

		public override string UrlExtension
		{
			get
			{
				return "CheckVersion";
			}
		}

		/// <summary>
		/// Always aimed at ServerUrl.Default rather than the versioned Current host used by
		/// BaseRequest.
		/// </summary>
		public override string Url
		{
			get
			{
				return string.Format("{0}/{1}", ServerUrl.Default, UrlExtension);
			}
		}

		public override void OnComplete(string result)
		{
			if (_onSuccess != null)
			{
				_onSuccess();
			}
		}

		public override void OnError(string error)
		{
		}
	}
}

using System.Collections.Generic;

namespace Server.Request
{
	public abstract class BaseRequest
	{
		/// <summary>
		/// Subclasses fill this directly; callers get a copy through GetParameters so they cannot
		/// change it.
		/// </summary>
		protected Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

		public abstract string UrlExtension { get; }

		public virtual string Url { get { return string.Format("{0}/{1}", ServerUrl.Current, UrlExtension); } }

		/// <summary>
		/// How many times ServerManager sends the request again after a failed attempt before it reports the error.
		/// </summary>
		protected virtual int Retries { get { return 0; } }

		public int RetryCount { get { return Retries; } }

		public abstract void OnComplete(string result);
		public abstract void OnError(string error);

		public IDictionary<string,string> GetParameters()
		{
			return new Dictionary<string, string>(Parameters);
		}

		/// <summary>
		/// Later values replace earlier ones for the same key.
		/// </summary>
		public virtual void AddParameters(IDictionary<string, string> input)
		{
			foreach (var pair in input)
			{
				Parameters[pair.Key] = pair.Value;
			}
		}
	}
}

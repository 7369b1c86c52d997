/*
 * Base class for ad providers: it tracks the manager's status, stores the caller's callbacks and
 * runs a coroutine that waits for a requested ad to load. A subclass's RequestInit starts the
 * provider request and later sets IsRequestSuccess or IsFailure, which the coroutine checks.
 * PlayAdInternal shows the ad and should end in OnAdSuccess or OnFail. RequestAd chooses by
 * Status: Ready reports at once, Preloading only swaps callbacks, and any other state resets the
 * flags and starts a new request that ends in success, failure or a 15-second timeout.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Advertisement
{
	public abstract class AbstractAdManager : MonoBehaviour, IAdManager
	{
		protected Coroutine _requestCoroutine;

		protected bool IsFailure;

		protected bool IsRequestSuccess;

		protected OnAdFailure OnFailure;
		protected OnAdSuccess OnRequestSuccess;
		protected OnAdSuccess OnSuccess;

		protected float Timeout
		{
			get { return 15.0f; }
		}

		public abstract bool Init (AdType adType);

		public abstract AdManagerType Type { get; }

		public AdManagerStatus Status { get; protected set; }

		public void PlayAd (AdType adType, OnAdSuccess onSuccess = null, OnAdFailure onFailure = null)
		{
			Log (string.Format ("{0}.PlayAd({1})", Type, adType));
			OnSuccess = onSuccess;
			OnFailure = onFailure;
			Status = AdManagerStatus.Playing;
			PlayAdInternal (adType);
		}

		protected abstract void PlayAdInternal (AdType adType);

		public void RequestAd (AdType adType, OnAdSuccess onRequestSuccess = null, OnAdFailure onFailure = null)
		{
			// An ad that is already loaded is reported at once, and no new request is made.
			if (Status == AdManagerStatus.Ready)
			{
				if (onRequestSuccess != null)
					onRequestSuccess (Type);
				return;
			}
			// While a request is running, only the callbacks are replaced, so the running
			// coroutine reports to the newest caller.
			if (Status == AdManagerStatus.Preloading)
			{
				Log (string.Format ("{0}.Request{1}() override", Type, adType));
				OnRequestSuccess = onRequestSuccess;
				OnFailure = onFailure;
				return;
			}
			Log (string.Format ("{0}.Request{1}()", Type, adType));
			// The flags must be cleared before the coroutine starts, because the coroutine checks
			// them straight after RequestInit. A leftover IsRequestSuccess would otherwise end the
			// new request at once.
			Init (onRequestSuccess, onFailure);
			_requestCoroutine = StartCoroutine (RequestCoroutine (adType));
		}

		private void Init (OnAdSuccess onRequestSuccess, OnAdFailure onFailure)
		{
			OnRequestSuccess = onRequestSuccess;
			OnFailure = onFailure;
			Status = AdManagerStatus.Preloading;
			IsRequestSuccess = false;
			IsFailure = false;
		}

		protected abstract void RequestInit (AdType adType);

		protected void Log (string message)
		{
		}

		protected virtual void RequestAdInternal (AdType adType)
		{
			_requestCoroutine = StartCoroutine (RequestCoroutine (adType));
		}

		private IEnumerator RequestCoroutine (AdType adType)
		{
			Log (string.Format ("{0}.RequestCoroutine({1})", Type, adType));
			RequestInit (adType);
			// Unscaled time keeps the timeout running even while Time.timeScale is zero.
			float startTime = Time.unscaledTime;
			while (true)
			{
				if (IsRequestSuccess)
				{
					RequestSuccess ();
					yield break;
				}
				if (IsFailure)
				{
					Log (string.Format ("{0}.requestFailure", Type));
					OnFail (adType, AdError.NoAd);
					yield break;
				}
				// The flags are checked every third frame. The timeout is tested only after these
				// waits, so a request can run a few frames past 15 seconds.
				yield return null;
				yield return null;
				yield return null;
				if (Time.unscaledTime - startTime > Timeout)
				{
					Log (string.Format ("{0}.requestTimeout: {1}", Type, adType));
					OnFail (adType, AdError.RequestTimeout);
					yield break;
				}
			}
		}

		private void RequestSuccess ()
		{
			Log (string.Format ("{0}.requestSuccess", Type));
			Unsubscribe ();
			Status = AdManagerStatus.Ready;
			if (OnRequestSuccess != null)
				OnRequestSuccess (Type);
		}

		protected void OnFail (AdType adType, AdError error)
		{
			Unsubscribe ();
			Status = AdManagerStatus.Failed;
			if (OnFailure != null)
				OnFailure (Type, error);
		}

		protected void OnAdSuccess (string message = "")
		{
			Log (string.Format ("{0}.OnAdSuccess(): ", Type) + message);
			Unsubscribe ();
			Status = AdManagerStatus.Finished;
			if (OnSuccess != null)
				OnSuccess (Type);
		}

		/// <summary>
		/// Subclasses override this to detach their provider events. The base version only stops
		/// the request coroutine, which every outcome and Reset go through.
		/// </summary>
		protected virtual void Unsubscribe ()
		{
			if (_requestCoroutine != null)
			{
				StopCoroutine (_requestCoroutine);
			}
		}

		public void Rename (string newName)
		{
			name = newName;
		}

		/// <summary>
		/// Stops a running request and clears callbacks so a reused manager never calls back to an
		/// earlier requester.
		/// </summary>
		public void Reset ()
		{
			Unsubscribe ();
			Status = AdManagerStatus.None;
			OnRequestSuccess = null;
			OnFailure = null;
			OnSuccess = null;
		}
	}
}

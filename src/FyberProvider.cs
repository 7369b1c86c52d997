/*
 * Wraps the Fyber SDK as an advertising provider. Awake starts the SDK with manual precaching, the
 * Prepare methods send requests, and the SDK callbacks subscribed in OnEnable store the returned
 * Ad per format. The Show methods start a stored Ad and clear it so it plays once. They keep the
 * caller's callback in OnAdShowEnd or OnRewardShowEnd until OnAdFinished reports the result. Pause
 * and resume go to FyberAdColonyFix, with the resume sent on the next Update.
 */
using UnityEngine;
using System;
using FyberPlugin;
public class FyberProvider : BaseAdvertisingProvider {
	public string appId;
	public string securityToken;
	private Ad interstitialAd;
	private Ad rewardedVideoAd;

	[SerializeField]
	private string m_androidAppId = "YOUR_ANDROID_APP_ID";
	[SerializeField]
	private string m_androidSecurityToken = "YOUR_ANDROID_SECURITY_TOKEN";

	[SerializeField]
	private string m_IOSAppId = "YOUR_IOS_APP_ID";
	[SerializeField]
	private string m_IOSSecurityToken = "YOUR_IOS_SECURITY_TOKEN";

	private void OnEnable()
	{
		FyberCallback.NativeError += OnNativeExceptionReceivedFromSDK;
		FyberCallback.AdAvailable += OnAdAvailable;
		FyberCallback.AdNotAvailable += OnAdNotAvailable;
		FyberCallback.RequestFail += OnRequestFail;

		FyberCallback.AdStarted += OnAdStarted;
		FyberCallback.AdFinished += OnAdFinished;

		// Pending request and show callbacks are dropped on both enable and disable, so none left
		// from an earlier activation can fire.
		OnAdRequestEnd = null;
		OnRewardRequestEnd = null;

		OnAdShowEnd = null;
		OnRewardShowEnd = null;
	}

	private void OnDisable()
	{
		FyberCallback.NativeError -= OnNativeExceptionReceivedFromSDK;
		FyberCallback.AdAvailable -= OnAdAvailable;
		FyberCallback.AdNotAvailable -= OnAdNotAvailable;
		FyberCallback.RequestFail -= OnRequestFail;

		FyberCallback.AdStarted -= OnAdStarted;
		FyberCallback.AdFinished -= OnAdFinished;

		OnAdRequestEnd = null;
		OnRewardRequestEnd = null;

		OnAdShowEnd = null;
		OnRewardShowEnd = null;
	}

	protected override void Awake() {
		base.Awake();

		appId = m_androidAppId;
		securityToken = m_androidSecurityToken;

		FyberLogger.EnableLogging(true);
		Fyber.With(appId)
			.WithSecurityToken(securityToken)
			.WithManualPrecaching()
			.Start();
	}

	public override void PrepareInterstitial() {
		DebugWrapper.Log ("ADS_Fyber_PrepareInterstitial_Start");

		InterstitialRequester
			.Create()
			.Request();
	}
	
	public override void PrepareRewardedVideo() {
		DebugWrapper.Log ("ADS_Fyber_PrepareRewardedVideo");
		RewardedVideoRequester
			.Create()
			.Request();
	}
	
	public override void ShowInterstitial(System.Action<bool> onShowingEnd = null) {
		DebugWrapper.Log ("ADS_Fyber_ShowInterstitial");
		// A null interstitialAd means nothing is loaded yet, so the else branch requests one and
		// reports false at once.
		if (interstitialAd != null) {
			DebugWrapper.Log ("ADS_Fyber_hasInterstitial");
			interstitialAd.Start();
			// The callback is kept until OnAdFinished reports this interstitial's end, and the Ad
			// is cleared so the same one is not started twice.
			OnAdShowEnd = onShowingEnd;
			interstitialAd = null;
		} else {
			DebugWrapper.Log ("ADS_Fyber_hasInterstitial_ELSE");
			this.PrepareInterstitial();
			if (onShowingEnd != null) {
				onShowingEnd.Invoke(false);
			}
		}
	}

	public override void ShowRewardedVideo(System.Action<bool> onShowingEnd = null) {
		DebugWrapper.Log ("ADS_Fyber_ShowReward");
		if (rewardedVideoAd != null) {
			DebugWrapper.Log ("ADS_Fyber_hasReward");
			rewardedVideoAd.Start();
			OnRewardShowEnd = onShowingEnd;
			rewardedVideoAd = null;
		} else {
			DebugWrapper.Log ("ADS_Fyber_hasReward_ELSE");
			// Unlike the interstitial path, no new request is sent here; the next rewarded video
			// is requested only after one finishes in OnAdFinished.
			if (onShowingEnd != null) {
				onShowingEnd.Invoke(false);
			}
		}
	}

	/// <summary>
	/// True only while a rewarded Ad has arrived through OnAdAvailable and has not yet been started
	/// or reported unavailable.
	/// </summary>
	public override bool CheckRewardVideo() {
		if (rewardedVideoAd != null) {
			return true;
		} else {
			return false;
		}
	}

	private void OnNativeExceptionReceivedFromSDK(string message)
	{
		DebugWrapper.Log("ADS_Fyber Fyber error: " + message);
	}
	
	private void OnAdAvailable(Ad ad)
	{
		switch (ad.AdFormat) {
		case AdFormat.INTERSTITIAL:
			interstitialAd = ad;
			DebugWrapper.Log ("ADS_Fyber_OnAdAvailable_AD = " + ad);
			// OnAdRequestEnd fires once and is then cleared, so a later availability event cannot
			// call it a second time.
			if (OnAdRequestEnd != null) {
				OnAdRequestEnd.Invoke (true);
				OnAdRequestEnd = null;
			}
			break;
		case AdFormat.REWARDED_VIDEO:
			rewardedVideoAd = ad;
			break;
		}
	}

	private void OnAdNotAvailable(AdFormat adFormat)
	{
		DebugWrapper.Log ("ADS_Fyber_OnAdAvailable_AD = " + adFormat);
		switch (adFormat) {
		case AdFormat.INTERSTITIAL:
			DebugWrapper.Log ("Fyber: ad not available.");
			interstitialAd = null;
			if (OnAdRequestEnd != null) {
				OnAdRequestEnd.Invoke (false);
				OnAdRequestEnd = null;
			}
			break;
		case AdFormat.REWARDED_VIDEO:
			DebugWrapper.Log ("Fyber: rewarded video not available.");
			rewardedVideoAd = null;
			break;
		}
	}
	
	private void OnRequestFail(RequestError error)
	{
		DebugWrapper.Log ("ADS_Fyber OnRequestError: " + error.Description);
		// The error does not say which format failed, so both pending request callbacks get false
		// and are cleared.
		if (OnAdRequestEnd != null) {
			OnAdRequestEnd.Invoke(false);
			OnAdRequestEnd = null;
		}
		if (OnRewardRequestEnd != null) {
			OnRewardRequestEnd.Invoke(false);
			OnRewardRequestEnd = null;
		}
	}

	/// <summary>
	/// Clears the stored Ad again when the SDK reports playback start, so CheckRewardVideo turns
	/// false even if the Show path had not cleared it.
	/// </summary>
	private void OnAdStarted(Ad ad)
	{
		switch (ad.AdFormat) {
		case AdFormat.INTERSTITIAL:
			interstitialAd = null;
			break;
		case AdFormat.REWARDED_VIDEO:
			rewardedVideoAd = null;
			break;
		}
	}
	
	private void OnAdFinished(AdResult result)
	{
		switch (result.AdFormat) {
		case AdFormat.INTERSTITIAL:
			// OnAdShowEnd is not cleared here; it is replaced on the next show or dropped on
			// enable or disable.
			if (this.OnAdShowEnd != null) {
				this.OnAdShowEnd.Invoke(true);
			}
			DebugWrapper.Log("ADS_Fyber interstitial closed with result: " + result.Status + "and message: " + result.Message);
			break;
		case AdFormat.REWARDED_VIDEO:
			DebugWrapper.Log("ADS_Fyber interstitial closed with result: " + result.Status + "and message: " + result.Message);
			// The reward callback gets true only on a completed view; any close requests a new video.
			if (this.OnRewardShowEnd != null) {
				this.OnRewardShowEnd.Invoke(result.Status == AdStatus.OK && result.Message == "CLOSE_FINISHED");
			}
			PrepareRewardedVideo ();
			DebugWrapper.Log("ADS_Fyber rewarded video closed with result: " + result.Status + "and message: " + result.Message);
			break;
		}
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		was_paused = true;
		FyberAdColonyFix.AndroidPause ();
	}

	/// <summary>
	/// Starts true, so the first Update also calls AndroidResume. Every pause event, whatever its
	/// value, sets the flag, so a resume follows on the next frame.
	/// </summary>
	private bool was_paused = true;
	private void Update()
	{
		if (was_paused) 
		{
			was_paused = false;
			FyberAdColonyFix.AndroidResume();
		}
	}
}

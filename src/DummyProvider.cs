/*
 * Answers every ad call at once with no network: each prepare or show logs a line, then reports
 * availability or success through the base class's raise methods and the caller's callback.
 */
using UnityEngine;

public class DummyProvider : BaseAdvertisingProvider {
	private string m_currentCurrencyId = "";
	
	public override void PrepareInterstitial() {
		Debug.Log(m_typeName + ": PrepareInterstitial");
	}
	
	public override void ShowInterstitial(System.Action afterShowInterstitialAction = null) {
		base.ShowInterstitial(afterShowInterstitialAction);
		
		Debug.Log(m_typeName + ": ShowInterstitial");
		PerformAfterShowInterstitialAction();
	}
	
	public override void PrepareRewardedVideo() {
		Debug.Log(m_typeName + ": PrepareRewardedVideo, currencyId = ");
		RaiseRewardedVideoAvailableChanged("", true);
	}
	
	public override void ShowRewardedVideo(System.Action<bool> afterShowRewardedAction = null) {
		Debug.Log(m_typeName + ": ShowRewardedVideo");
		// The video is marked unavailable before the reward result is raised, and only then does
		// the callback get true.
		RaiseRewardedVideoAvailableChanged(m_currentCurrencyId, false);
		RaiseRewardedVideoResultReceived(m_currentCurrencyId, true);
		if (afterShowRewardedAction != null) {
			afterShowRewardedAction(true);
		}
	}
}

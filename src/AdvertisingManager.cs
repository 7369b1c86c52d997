using System;
using System.Collections.Generic;
using Advertisement;

/// <summary>
/// Entry point for ads: one assistant per ad type, each over its own set of network managers, which are children of
/// this object. Rewarded videos and interstitials use Fyber, Chartboost and Unity Ads; the offer wall only Fyber.
/// </summary>
public class AdvertisingManager : BehaviourSingleton<AdvertisingManager>
{
	private readonly UnityAdsWrapper _unityAds = new UnityAdsWrapper();

	private AssistantAdManager _rewarded;
	private AssistantAdManager _interstitial;
	private AssistantAdManager _offerWall;

	/// <summary>
	/// Premium players see no interstitials.
	/// </summary>
	public bool NeedShowInterstitial
	{
		get { return !Data.PlayerData.Instance.IsPremium; }
	}

	protected override void Awake()
	{
		base.Awake();
		if (m_isDestroyed)
		{
			return;
		}

		_unityAds.Init();

		_rewarded = new RewardedAssistantAdManager(new List<IAdManager>
		{
			CreateManager<FyberAdManager>(), CreateManager<ChartboostAdManager>(), CreateManager<UnityAdsAdManager>()
		});
		_rewarded.SetDelayer(gameObject.AddComponent<Delayer>());

		_interstitial = new InterstitialAssistantAdManager(new List<IAdManager>
		{
			CreateManager<FyberAdManager>(), CreateManager<ChartboostAdManager>(), CreateManager<UnityAdsAdManager>()
		});
		_interstitial.SetDelayer(gameObject.AddComponent<Delayer>());

		_offerWall = new OfferWallAssistantAdManager(new List<IAdManager> { CreateManager<FyberAdManager>() });
		_offerWall.SetDelayer(gameObject.AddComponent<Delayer>());
	}

	/// <summary>
	/// The callback gets true only when the video was watched to the end.
	/// </summary>
	public void ShowRewardedVideo(Action<bool> callback)
	{
		_rewarded.RequestCyclic(() => Report(callback, true), () => Report(callback, false));
	}

	public void ShowRewardedVideoWithCallback(Action<bool> callback)
	{
		ShowRewardedVideo(callback);
	}

	/// <summary>
	/// Each call prefers the next network in turn.
	/// </summary>
	public void ShowInterstitial(Action<bool> callback)
	{
		_interstitial.RequestCyclic(() => Report(callback, true), () => Report(callback, false));
	}

	/// <summary>
	/// Asks the networks that have no interstitial yet to load one, so the next show can start at once.
	/// </summary>
	public void PrepareInterstitial()
	{
		if (NeedShowInterstitial)
		{
			_interstitial.PreloadAd();
		}
	}

	/// <summary>
	/// The offer wall reports only a failure; nothing comes back when the player closes it.
	/// </summary>
	public void ShowOfferWall(Action<bool> callback)
	{
		_offerWall.Request(() => Report(callback, true), () => Report(callback, false));
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		_rewarded.OnApplicationPause(pauseStatus);
		_interstitial.OnApplicationPause(pauseStatus);
		_offerWall.OnApplicationPause(pauseStatus);
	}

	private T CreateManager<T>() where T : AbstractAdManager
	{
		var managerObject = new UnityEngine.GameObject(typeof(T).Name);
		managerObject.transform.SetParent(transform, false);
		return managerObject.AddComponent<T>();
	}

	private static void Report(Action<bool> callback, bool success)
	{
		if (callback != null)
		{
			callback(success);
		}
	}
}

namespace Advertisements
{
}

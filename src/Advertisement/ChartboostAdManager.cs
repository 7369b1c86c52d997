/*
 * Wraps the Chartboost SDK as one ad network for rewarded videos and interstitials, on top of the
 * AbstractAdManager request and play flow. The SDK object is created once across all instances and
 * kept across scene loads. Once the SDK reports initialisation, automatic caching is turned off,
 * so ads are cached only when a request asks. A request reports success at once when an ad is
 * already cached; otherwise it subscribes to SDK cache events that set the base class's success or
 * failure flags. Playback subscribes to close, dismiss, completion and failure events and maps SDK
 * errors to AdError.
 */
using ChartboostSDK;

namespace Advertisement
{
    using UnityEngine;

    public class ChartboostAdManager : AbstractAdManager
    {
        /// <summary>
        /// Shared by every instance, so only the first Init creates the SDK object. OnDestroy
        /// clears it, so a later Init creates the object again.
        /// </summary>
        private static bool _isInitialized;

        public override AdManagerType Type
        {
            get { return AdManagerType.Chartboost; }
        }

        private CBLocation Location
        {
            get { return CBLocation.Default; }
        }

    #region Public Methods

        /// <summary>
        /// Always returns true without checking the ad type, so this network passes the
        /// coordinator's Init filter for any type.
        /// </summary>
        public override bool Init(AdType adType)
        {
            if (_isInitialized)
            {
                return true;
            }
            DontDestroyOnLoad(Chartboost.Create());
            Chartboost.didInitialize += LateInit;
            _isInitialized = true;
            return true;
        }

        private void OnDestroy()
        {
            _isInitialized = false;
        }

        /// <summary>
        /// Unsubscribes itself so it runs once, then disables auto-caching whatever the initialised
        /// argument is.
        /// </summary>
        private void LateInit(bool initialized)
        {
            Chartboost.didInitialize -= LateInit;
            Chartboost.setAutoCacheAds(false);
        }

    #endregion

    #region Protected Methods

        /// <summary>
        /// Subscribes before showing so the SDK's result events reach this instance. Any type other
        /// than Interstitial is shown as a rewarded video.
        /// </summary>
        protected override void PlayAdInternal(AdType adType)
        {
            if (!Chartboost.isInitialized())
            {
                Log(string.Format("{0}: Not initialized!", Type));
                OnFail(adType, AdError.NativeError);
            }
            else
            {
                if (adType == AdType.Interstitial)
                {
                    Chartboost.didFailToLoadInterstitial += OnAdErrorInterstitial;
                    Chartboost.didCloseInterstitial += OnAdClosedInterstitial;
                    // Close and dismiss both go to the same handler, which reports nothing once
                    // Status is Finished.
                    Chartboost.didDismissInterstitial += OnAdClosedInterstitial;
                    Chartboost.showInterstitial(Location);
                }
                else
                {
                    Chartboost.didFailToLoadRewardedVideo += OnAdErrorRewardedVideo;
                    Chartboost.didCompleteRewardedVideo += OnRewardedCompleted;
                    Chartboost.showRewardedVideo(Location);
                }
            }
        }

        protected override void RequestAdInternal(AdType adType)
        {
            if (!Chartboost.isInitialized())
            {
                Log(string.Format("{0}: Not initialized!", Type));
                OnFail(adType, AdError.NativeError);
            }
            else if (adType == AdType.RewardedVideo && Chartboost.hasRewardedVideo(Location) ||
                     adType == AdType.Interstitial && Chartboost.hasInterstitial(Location))
            {
                // Because && binds tighter than ||, this branch runs only when the cached ad
                // matches the requested type. Handlers from an earlier request are removed before
                // Ready is reported.
                Unsubscribe();
                Log(string.Format("{0}.{1} already cached!", Type, adType));
                Status = AdManagerStatus.Ready;
                if (OnRequestSuccess != null)
                {
                    OnRequestSuccess(Type);
                }
            }
            else
            {
                // With no cached ad, the base request path takes over.
                base.RequestAdInternal(adType);
            }
        }

        /// <summary>
        /// Caches the requested type. Every type except rewarded video caches an interstitial.
        /// </summary>
        protected override void RequestInit(AdType adType)
        {
            if (adType == AdType.RewardedVideo)
            {
                Chartboost.didCacheRewardedVideo += OnAdCachedRewardedVideo;
                Chartboost.didFailToLoadRewardedVideo += OnAdErrorRewardedVideo;
                Chartboost.cacheRewardedVideo(Location);
            }
            else
            {
                Chartboost.didCacheInterstitial += OnAdCachedInterstitial;
                Chartboost.didFailToLoadInterstitial += OnAdErrorInterstitial;
                Chartboost.cacheInterstitial(Location);
            }
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            Chartboost.didFailToLoadInterstitial -= OnAdErrorInterstitial;
            Chartboost.didFailToLoadRewardedVideo -= OnAdErrorRewardedVideo;
            Chartboost.didCacheInterstitial -= OnAdCachedInterstitial;
            Chartboost.didCacheRewardedVideo -= OnAdCachedRewardedVideo;
            Chartboost.didCloseInterstitial -= OnAdClosedInterstitial;
            Chartboost.didDismissInterstitial -= OnAdClosedInterstitial;
            Chartboost.didCompleteRewardedVideo -= OnRewardedCompleted;
        }

    #endregion

    #region Callbacks

        private void OnAdClosedInterstitial(CBLocation cbLocation)
        {
            if (Status != AdManagerStatus.Finished)
            {
                OnAdSuccess("InterstitialClosed");
            }
        }

        private void OnRewardedCompleted(CBLocation cbLocation, int reward)
        {
            OnAdSuccess("RewardCompleted");
        }

        /// <summary>
        /// A finished cache only sets the base class flag, which the base class turns into the
        /// request result.
        /// </summary>
        private void OnAdCachedInterstitial(CBLocation cbLocation)
        {
            IsRequestSuccess = true;
        }

        private void OnAdCachedRewardedVideo(CBLocation cbLocation)
        {
            IsRequestSuccess = true;
        }

        private void OnAdErrorInterstitial(CBLocation cbLocation, CBImpressionError cbImpressionError)
        {
            Log(string.Format("{0}.OnAdErrorInterstitial(): {1}", Type, cbImpressionError));
            // No ad found while preloading is recorded only as the failure flag. Any other error,
            // or any error outside preloading, fails the ad at once.
            if (cbImpressionError == CBImpressionError.NoAdFound && Status == AdManagerStatus.Preloading)
            {
                IsFailure = true;
            }
            else
            {
                OnFail(AdType.Interstitial, cbImpressionError);
            }
        }

        private void OnAdErrorRewardedVideo(CBLocation cbLocation, CBImpressionError cbImpressionError)
        {
            Log(string.Format("{0}.OnAdErrorRewardedVideo(): {1}", Type, cbImpressionError));
            if (cbImpressionError == CBImpressionError.NoAdFound && Status == AdManagerStatus.Preloading)
            {
                IsFailure = true;
            }
            else
            {
                OnFail(AdType.RewardedVideo, cbImpressionError);
            }
        }

    #endregion

    #region Private Methods

        private void OnFail(AdType adType, CBImpressionError cbImpressionError)
        {
            OnFail(adType, ImpressionErrorToAdError(cbImpressionError));
        }

        /// <summary>
        /// UserCancellation becomes VideoInterrupted, NoAdFound becomes NoAd, and every other SDK
        /// error becomes NativeError.
        /// </summary>
        private AdError ImpressionErrorToAdError(CBImpressionError error)
        {
            if (error == CBImpressionError.UserCancellation)
            {
                return AdError.VideoInterrupted;
            }

            return error == CBImpressionError.NoAdFound ? AdError.NoAd : AdError.NativeError;
        }

    #endregion
    }
}

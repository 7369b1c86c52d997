// Stand-in for the Chartboost SDK (ChartboostSDK): caching answers on a later frame, with no ad unless a test turned Chartboost's fill on (SdkStub.AdsStandIn).
using System;
using System.Collections.Generic;
using EngineStub;
using SdkStub;
using UnityEngine;

namespace ChartboostSDK
{
    public class CBLocation
    {
        /// <summary>
        /// Only Default exists in this stub, unlike the Chartboost SDK, whose CBLocation also
        /// offers other named locations and locationFromName for custom ones.
        /// </summary>
        public static readonly CBLocation Default = new CBLocation("Default");

        private readonly string _name;

        private CBLocation(string name)
        {
            _name = name;
        }

        public override string ToString() => _name;
    }

    /// <summary>
    /// This stub has only these two values, unlike the Chartboost SDK, whose CBImpressionError has
    /// many more failure reasons.
    /// </summary>
    public enum CBImpressionError
    {
        NoAdFound,
        UserCancellation
    }

    /// <summary>
    /// The SDK object. Create makes it once and reports didInitialize on a later frame. Ads are cached per location
    /// and used up when shown.
    /// </summary>
    public class Chartboost : MonoBehaviour
    {
        private static Chartboost s_instance;
        private static bool s_initialized;
        private static bool s_autoCacheAds = true;
        private static readonly HashSet<CBLocation> s_cachedInterstitials = new HashSet<CBLocation>();
        private static readonly HashSet<CBLocation> s_cachedRewardedVideos = new HashSet<CBLocation>();

        static Chartboost()
        {
            World.Resetting += () =>
            {
                s_instance = null;
                s_initialized = false;
                s_autoCacheAds = true;
                s_cachedInterstitials.Clear();
                s_cachedRewardedVideos.Clear();
                didInitialize = null;
                didCacheInterstitial = null;
                didCacheRewardedVideo = null;
                didFailToLoadInterstitial = null;
                didFailToLoadRewardedVideo = null;
                didCloseInterstitial = null;
                didDismissInterstitial = null;
                didCompleteRewardedVideo = null;
            };
        }

        public static event Action<bool> didInitialize;
        public static event Action<CBLocation> didCacheInterstitial;
        public static event Action<CBLocation> didCacheRewardedVideo;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadInterstitial;
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;
        public static event Action<CBLocation> didCloseInterstitial;
        public static event Action<CBLocation> didDismissInterstitial;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;

        public static Chartboost Create()
        {
            if (s_instance != null)
                return s_instance;
            s_instance = new GameObject("Chartboost").AddComponent<Chartboost>();
            SdkFrames.Later(() =>
            {
                s_initialized = s_instance != null;
                didInitialize?.Invoke(s_initialized);
            });
            return s_instance;
        }

        public static bool isInitialized() => s_initialized && s_instance != null;

        public static void setAutoCacheAds(bool autoCacheAds)
        {
            s_autoCacheAds = autoCacheAds;
        }

        public static bool hasInterstitial(CBLocation location) => s_cachedInterstitials.Contains(location);

        public static bool hasRewardedVideo(CBLocation location) => s_cachedRewardedVideos.Contains(location);

        public static void cacheInterstitial(CBLocation location)
        {
            SdkFrames.Later(() =>
            {
                if (AdsStandIn.HasFill(AdNetwork.Chartboost))
                {
                    s_cachedInterstitials.Add(location);
                    didCacheInterstitial?.Invoke(location);
                }
                else
                {
                    didFailToLoadInterstitial?.Invoke(location, CBImpressionError.NoAdFound);
                }
            });
        }

        public static void cacheRewardedVideo(CBLocation location)
        {
            SdkFrames.Later(() =>
            {
                if (AdsStandIn.HasFill(AdNetwork.Chartboost))
                {
                    s_cachedRewardedVideos.Add(location);
                    didCacheRewardedVideo?.Invoke(location);
                }
                else
                {
                    didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.NoAdFound);
                }
            });
        }

        /// <summary>Shows a cached interstitial, closed on a later frame; without one, reports NoAdFound.</summary>
        public static void showInterstitial(CBLocation location)
        {
            if (!s_cachedInterstitials.Remove(location))
            {
                SdkFrames.Later(() => didFailToLoadInterstitial?.Invoke(location, CBImpressionError.NoAdFound));
                return;
            }
            AdsStandIn.RecordShown(AdNetwork.Chartboost, "Interstitial");
            SdkFrames.Later(() =>
            {
                didDismissInterstitial?.Invoke(location);
                didCloseInterstitial?.Invoke(location);
                if (s_autoCacheAds) cacheInterstitial(location);
            });
        }

        /// <summary>
        /// Shows a cached rewarded video: completed on a later frame when watched to the end, UserCancellation when
        /// closed early; without one, reports NoAdFound.
        /// </summary>
        public static void showRewardedVideo(CBLocation location)
        {
            if (!s_cachedRewardedVideos.Remove(location))
            {
                SdkFrames.Later(() => didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.NoAdFound));
                return;
            }
            AdsStandIn.RecordShown(AdNetwork.Chartboost, "RewardedVideo");
            var watched = AdsStandIn.WatchToEnd;
            SdkFrames.Later(() =>
            {
                // No reward amount is configured in the stand-in.
                if (watched)
                    didCompleteRewardedVideo?.Invoke(location, 0);
                else
                    didFailToLoadRewardedVideo?.Invoke(location, CBImpressionError.UserCancellation);
                if (s_autoCacheAds) cacheRewardedVideo(location);
            });
        }
    }
}

// Stand-in for the Unity Ads SDK (UnityEngine.Advertisements): a placement is ready only after Initialize and while a test has turned Unity Ads' fill on (SdkStub.AdsStandIn).
using System;
using EngineStub;
using SdkStub;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        static Advertisement()
        {
            World.Resetting += () => isInitialized = false;
        }

        /// <summary>The stand-in runs as an Android player, which Unity Ads supports.</summary>
        public static bool isSupported => true;

        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId)
        {
            isInitialized = true;
            Debug.Log("[UnityAds] initialized for game " + gameId);
        }

        public static bool IsReady(string placementId) => isInitialized && AdsStandIn.HasFill(AdNetwork.UnityAds);

        /// <summary>
        /// Shows the placement; the result comes on a later frame: Finished, Skipped when closed early, or Failed when
        /// the placement was not ready.
        /// </summary>
        public static void Show(string placementId, ShowOptions options)
        {
            ShowResult result;
            if (!IsReady(placementId))
            {
                result = ShowResult.Failed;
            }
            else
            {
                AdsStandIn.RecordShown(AdNetwork.UnityAds, placementId);
                result = AdsStandIn.WatchToEnd ? ShowResult.Finished : ShowResult.Skipped;
            }
            SdkFrames.Later(() => options?.resultCallback?.Invoke(result));
        }
    }
}

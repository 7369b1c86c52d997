/*
 * Wraps the Unity Ads SDK behind the shared ad-manager base. Init picks a placement for the ad
 * type and leaves the component disabled. RequestInit enables it, so Update polls readiness each
 * frame until the placement reports ready. PlayAdInternal shows the ad and routes the show result
 * back through the base's failure or success callbacks.
 */
using UnityEngine.Advertisements;

namespace Advertisement
{
    public class UnityAdsAdManager : AbstractAdManager
    {
        public override AdManagerType Type => AdManagerType.Unity;

        private string _placementId;

        private AdType _adType;

        public override bool Init(AdType adType)
        {
            _adType = adType;

            // Disabled components get no Update calls, so polling stays off until RequestInit
            // switches it on.
            enabled = false;
            if (adType == AdType.Watch)
            {
                _placementId = "rewardedVideo";
            }
            else
            {
                _placementId = "video";
            }

            return true;
        }

        protected override void RequestInit(AdType adType)
        {
            enabled = true;
        }

        private void Update()
        {
            IsRequestSuccess = UnityEngine.Advertisements.Advertisement.IsReady(_placementId);

            // Once the placement is ready, polling stops and IsRequestSuccess keeps its last
            // value, true.
            if (IsRequestSuccess)
            {
                enabled = false;
            }
        }

        protected override void PlayAdInternal(AdType adType)
        {
            var options = new ShowOptions
            {
                resultCallback = OnAdFinished
            };

            UnityEngine.Advertisements.Advertisement.Show(_placementId, options);
        }

        private void OnAdFinished(ShowResult result)
        {
            Log($"{Type}.AdFinished({result})");
            switch (result)
            {
                case ShowResult.Failed:
                    OnFail(_adType, AdError.NativeError);
                    return;
                // A skipped video is reported as a failure rather than a success.
                case ShowResult.Skipped:
                    OnFail(_adType, AdError.VideoInterrupted);
                    return;
                case ShowResult.Finished:
                    OnAdSuccess("");
                    return;
            }
        }
    }
}

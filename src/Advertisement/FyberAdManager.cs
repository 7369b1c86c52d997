/*
 * Wraps the Fyber plugin as one ad network serving rewarded videos, interstitials and offer walls.
 * Init maps the coordinator's ad type to a plugin ad format kept per instance, and starts the
 * plugin only once for all instances. A request subscribes to the plugin's static callbacks and
 * asks for an ad of that format; PlayAdInternal later starts the ad that arrived. Because the
 * callbacks are shared, the handlers compare the reported format with this instance's format.
 * Results reach the base class through its flags and through OnAdSuccess or OnFail.
 */
namespace Advertisement
{
    public class FyberAdManager : AbstractAdManager
    {
        /// <summary>
        /// Static, so the plugin is started once for all instances. OnDestroy clears it.
        /// </summary>
        private static bool _initialized;
        private FyberPlugin.Ad _ad;
        private FyberPlugin.AdFormat _adFormat;

        public override AdManagerType Type
        {
            get { return AdManagerType.Fyber; }
        }

        /// <summary>
        /// The format is set before the started check, so each instance gets its own format even
        /// when the plugin is already running. Always returns true.
        /// </summary>
        public override bool Init(AdType adType)
        {
            switch (adType)
            {
                case AdType.RewardedVideo:
                    _adFormat = FyberPlugin.AdFormat.REWARDED_V;
                    break;
                case AdType.OfferWall:
                    _adFormat = FyberPlugin.AdFormat.OFFER_WALL;
                    break;
                default:
                    _adFormat = FyberPlugin.AdFormat.INTERSTITIAL;
                    break;
            }

            if (_initialized)
            {
                return true;
            }

            FyberPlugin.Fyber.With("YOUR_FYBER_APP_ID")
                .WithSecurityToken("YOUR_FYBER_SECURITY_TOKEN")
                .Start();

            _initialized = true;
            return true;
        }

        private void OnDestroy()
        {
            _initialized = false;
        }

    #region Protected Methods

        /// <summary>
        /// Any native error is reported as NoAd for this instance's format.
        /// </summary>
        private void OnNativeError(string s)
        {
            Log(string.Format("{0}.OnNativeError(): ", Type) + s);

            OnFail(GetAdType(_adFormat), AdError.NoAd);
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            FyberPlugin.FyberCallback.AdAvailable -= OnAdAvailable;
            FyberPlugin.FyberCallback.AdNotAvailable -= OnAdNotAvailable;
            FyberPlugin.FyberCallback.AdFinished -= OnAdFinished;
            FyberPlugin.FyberCallback.NativeError -= OnNativeError;
            FyberPlugin.FyberCallback.RequestFail -= OnRequestFail;
        }

        protected override void RequestInit(AdType adType)
        {
            // Clears the stored ad so PlayAdInternal only starts an ad that arrived for this
            // request.
            _ad = null;

            FyberPlugin.FyberCallback.AdAvailable += OnAdAvailable;
            FyberPlugin.FyberCallback.AdNotAvailable += OnAdNotAvailable;
            // An offer wall's play is never unsubscribed, so its error handler may still be there.
            FyberPlugin.FyberCallback.NativeError -= OnNativeError;
            FyberPlugin.FyberCallback.NativeError += OnNativeError;
            FyberPlugin.FyberCallback.RequestFail += OnRequestFail;

            if (adType == AdType.RewardedVideo)
            {
                FyberPlugin.RewardedVideoRequester.Create()
                    .NotifyUserOnCompletion(false)
                    .Request();
            }
            else if (adType == AdType.Interstitial)
            {
                FyberPlugin.InterstitialRequester.Create()
                    .Request();
            }
            else
            {
                // Offer walls pass the player's session id as the pub0 parameter.
                FyberPlugin.OfferWallRequester.Create()
                    .AddParameter("pub0", Data.PlayerData.Instance.SessionId)
                    .Request();
            }
        }
    #endregion

    #region Callbacks

    #region Native listener callbacks

        /// <summary>
        /// Stores the first ad of this instance's format and stops listening for more. Ads of other
        /// formats are left to the instances that requested them.
        /// </summary>
        private void OnAdAvailable(FyberPlugin.Ad ad)
        {
            if (ad.AdFormat == _adFormat)
            {
                Log(string.Format("{0}.OnAdAvailable(): ", Type) + ad.PlacementId);
                _ad = ad;
                IsRequestSuccess = true;
                FyberPlugin.FyberCallback.AdAvailable -= OnAdAvailable;
            }
        }

        private void OnAdNotAvailable(FyberPlugin.AdFormat adFormat)
        {
            if (adFormat == _adFormat)
            {
                Log(string.Format("{0}.OnAdNotAvailable(): ", Type) + adFormat);
                IsFailure = true;
            }
        }

        /// <summary>
        /// Not filtered by format, so a request failure marks every subscribed instance as failed.
        /// </summary>
        private void OnRequestFail(FyberPlugin.RequestError requestError)
        {
            Log(string.Format("{0}.OnRequestFail(): ", Type) + requestError.Description);
            IsFailure = true;
        }
        #endregion

        /// <summary>
        /// Starts the ad stored by OnAdAvailable and clears it, so a new request is needed before
        /// the next play.
        /// </summary>
        protected override void PlayAdInternal(AdType adType)
        {
            FyberPlugin.FyberCallback.AdFinished += OnAdFinished;
            FyberPlugin.FyberCallback.NativeError += OnNativeError;
            _ad.Start();
            _ad = null;
        }

        /// <summary>
        /// Only a rewarded video closed with CLOSE_FINISHED, or an interstitial with status
        /// SUCCESS, counts as success. Every other rewarded or interstitial result is reported as
        /// an interruption.
        /// </summary>
        private void OnAdFinished(FyberPlugin.AdResult adResult)
        {
            if (adResult.AdFormat != _adFormat)
            {
                return;
            }

            Log(string.Format("{0}.AdFinished()", Type));
            if (adResult.AdFormat == FyberPlugin.AdFormat.REWARDED_V)
            {
                if (adResult.Message == "CLOSE_FINISHED")
                {
                    OnAdSuccess(adResult.Message);
                }
                else if (adResult.Message == "CLOSE_ABORTED")
                {
                    OnAdInterrupted(adResult.AdFormat, adResult.Message);
                }
                else
                {
                    OnAdInterrupted(adResult.AdFormat, adResult.Message);
                }
            }
            else if (adResult.AdFormat == FyberPlugin.AdFormat.INTERSTITIAL)
            {
                if (adResult.Status == FyberPlugin.AdStatus.SUCCESS)
                {
                    OnAdSuccess(adResult.Message);
                }
                else
                {
                    OnAdInterrupted(adResult.AdFormat, adResult.Message);
                }
            }
            else // other ad formats
            {
                // Offer wall results return here without unsubscribing from AdFinished.
                return;
            }

            FyberPlugin.FyberCallback.AdFinished -= OnAdFinished;
        }

        private void OnAdInterrupted(FyberPlugin.AdFormat format, string message = "")
        {
            Log(string.Format("{0}.OnAdInterrupted(): ", Type) + message);
            OnFail(GetAdType(format), AdError.VideoInterrupted);
        }
        #endregion

        /// <summary>
        /// The inverse of the mapping in Init. Any format other than rewarded video or offer wall
        /// maps to Interstitial.
        /// </summary>
        private static AdType GetAdType(FyberPlugin.AdFormat adFormat)
        {
            switch (adFormat)
            {
                case FyberPlugin.AdFormat.REWARDED_V:
                    return AdType.RewardedVideo;
                case FyberPlugin.AdFormat.OFFER_WALL:
                    return AdType.OfferWall;
                default:
                    return AdType.Interstitial;
            }
        }
    }
}

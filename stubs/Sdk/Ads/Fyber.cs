// Stand-in for the Fyber SDK (FyberPlugin): requests answer on a later frame through FyberCallback, with no ad unless a test turned Fyber's fill on (SdkStub.AdsStandIn).
using System;
using System.Collections.Generic;
using SdkStub;

namespace FyberPlugin
{
    public enum AdFormat
    {
        REWARDED_V,
        INTERSTITIAL,
        OFFER_WALL
    }

    public enum AdStatus
    {
        SUCCESS
    }

    public class RequestError
    {
        internal RequestError(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public class AdResult
    {
        internal AdResult(AdFormat format, AdStatus status, string message)
        {
            AdFormat = format;
            Status = status;
            Message = message;
        }

        public AdFormat AdFormat { get; }
        public AdStatus Status { get; }

        /// <summary>"CLOSE_FINISHED" when the viewer watched to the end, "CLOSE_ABORTED" when closed early.</summary>
        public string Message { get; }
    }

    /// <summary>An ad that a request found; it can be shown once.</summary>
    public class Ad
    {
        private bool _started;

        internal Ad(AdFormat format)
        {
            AdFormat = format;
        }

        public AdFormat AdFormat { get; }

        /// <summary>No placement is configured in the stand-in, so this is empty.</summary>
        public string PlacementId => string.Empty;

        /// <summary>Shows the ad; AdFinished follows on a later frame.</summary>
        public void Start()
        {
            if (_started)
            {
                SdkFrames.Later(() => FyberCallback.RaiseNativeError("the ad was already shown"));
                return;
            }
            _started = true;
            AdsStandIn.RecordShown(AdNetwork.Fyber, AdFormat.ToString());
            var message = AdsStandIn.WatchToEnd ? "CLOSE_FINISHED" : "CLOSE_ABORTED";
            SdkFrames.Later(() => FyberCallback.RaiseAdFinished(new AdResult(AdFormat, AdStatus.SUCCESS, message)));
        }
    }

    /// <summary>The SDK's events, shared by every request and ad.</summary>
    public static class FyberCallback
    {
        static FyberCallback()
        {
            EngineStub.World.Resetting += () =>
            {
                AdAvailable = null;
                AdNotAvailable = null;
                AdFinished = null;
                NativeError = null;
                RequestFail = null;
            };
        }

        public static event Action<Ad> AdAvailable;
        public static event Action<AdFormat> AdNotAvailable;
        public static event Action<AdResult> AdFinished;
        public static event Action<string> NativeError;
        public static event Action<RequestError> RequestFail;

        internal static void RaiseAdAvailable(Ad ad) => AdAvailable?.Invoke(ad);
        internal static void RaiseAdNotAvailable(AdFormat format) => AdNotAvailable?.Invoke(format);
        internal static void RaiseAdFinished(AdResult result) => AdFinished?.Invoke(result);
        internal static void RaiseNativeError(string message) => NativeError?.Invoke(message);
        internal static void RaiseRequestFail(RequestError error) => RequestFail?.Invoke(error);
    }

    /// <summary>Starts the SDK: Fyber.With(appId).WithSecurityToken(token).Start().</summary>
    public class Fyber
    {
        private static bool s_started;
        private readonly string _appId;
        private string _securityToken;

        static Fyber()
        {
            EngineStub.World.Resetting += () => s_started = false;
        }

        private Fyber(string appId)
        {
            _appId = appId;
        }

        public static Fyber With(string appId)
        {
            return new Fyber(appId);
        }

        public Fyber WithSecurityToken(string securityToken)
        {
            // This stub stores the token but never reads it, whereas Fyber uses it to sign
            // virtual-currency requests.
            _securityToken = securityToken;
            return this;
        }

        public void Start()
        {
            s_started = true;
            UnityEngine.Debug.Log("[Fyber] started for app " + _appId);
        }

        /// <summary>Answers a request on a later frame: AdAvailable when Fyber has fill, AdNotAvailable otherwise.</summary>
        internal static void Request(AdFormat format, IDictionary<string, string> parameters)
        {
            var text = "[Fyber] request " + format;
            if (parameters != null)
                foreach (var pair in parameters) text += " " + pair.Key + "=" + pair.Value;
            UnityEngine.Debug.Log(text);
            if (!s_started)
            {
                SdkFrames.Later(() => FyberCallback.RaiseRequestFail(new RequestError("the SDK was not started")));
                return;
            }
            SdkFrames.Later(() =>
            {
                if (AdsStandIn.HasFill(AdNetwork.Fyber))
                    FyberCallback.RaiseAdAvailable(new Ad(format));
                else
                    FyberCallback.RaiseAdNotAvailable(format);
            });
        }
    }

    public class RewardedVideoRequester
    {
        private bool _notifyUserOnCompletion = true;

        private RewardedVideoRequester() { }

        public static RewardedVideoRequester Create() => new RewardedVideoRequester();

        public RewardedVideoRequester NotifyUserOnCompletion(bool notify)
        {
            // This stub stores the flag but never reads it, whereas Fyber uses it to decide
            // whether a toast tells the user a reward is coming after a completed video.
            _notifyUserOnCompletion = notify;
            return this;
        }

        public void Request() => Fyber.Request(AdFormat.REWARDED_V, null);
    }

    public class InterstitialRequester
    {
        private InterstitialRequester() { }

        public static InterstitialRequester Create() => new InterstitialRequester();

        public void Request() => Fyber.Request(AdFormat.INTERSTITIAL, null);
    }

    public class OfferWallRequester
    {
        private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

        private OfferWallRequester() { }

        public static OfferWallRequester Create() => new OfferWallRequester();

        public OfferWallRequester AddParameter(string key, string value)
        {
            _parameters[key] = value;
            return this;
        }

        public void Request() => Fyber.Request(AdFormat.OFFER_WALL, _parameters);
    }
}

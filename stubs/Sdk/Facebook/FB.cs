// Stand-in for the Facebook SDK for Unity (Facebook.Unity): Init completes on a later frame; nobody is logged in and a login fails; app events are logged (SdkStub.AnalyticsStandIn).
using System;
using System.Collections.Generic;
using EngineStub;
using SdkStub;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IShareResult : IResult
    {
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        /// <summary>The logged-in user's token; null while nobody is logged in.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
    }

    internal class LoginResult : ILoginResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
    }

    internal class ShareResult : IShareResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
    }

    public static class FB
    {
        static FB()
        {
            World.Resetting += () =>
            {
                IsInitialized = false;
                AccessToken.CurrentAccessToken = null;
            };
        }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null,
            string authResponse = null)
        {
            // This stub ignores onHideUnity and authResponse, whereas the Facebook SDK calls
            // onHideUnity when its own views cover or uncover the game.
            SdkFrames.Later(() =>
            {
                IsInitialized = true;
                onInitComplete?.Invoke();
            });
        }

        /// <summary>
        /// Answers on a later frame with an error (no Facebook account on this device).
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null,
            FacebookDelegate<ILoginResult> callback = null)
        {
            SdkFrames.Later(() =>
            {
                var result = new LoginResult();
                if (!IsInitialized)
                {
                    result.Error = "The Facebook SDK is not initialized";
                }
                else
                {
                    result.Error = "Login failed: no Facebook account";
                }
                callback?.Invoke(result);
            });
        }

        /// <summary>Shares a link on a later frame: logged when someone is logged in, an error otherwise.</summary>
        public static void ShareLink(Uri contentURL, string contentTitle = "", string contentDescription = "",
            Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            SdkFrames.Later(() =>
            {
                var result = new ShareResult();
                if (!IsLoggedIn)
                    result.Error = "Nobody is logged in to Facebook";
                else
                    UnityEngine.Debug.Log("[Facebook] shared " + contentURL + " \"" + contentTitle + "\" " +
                        contentDescription + " " + photoURL);
                callback?.Invoke(result);
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null,
            Dictionary<string, object> parameters = null)
        {
            if (!IsInitialized)
            {
                AnalyticsStandIn.Drop("Facebook", logEvent);
                return;
            }
            var values = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
            if (valueToSum != null) values["_valueToSum"] = valueToSum.Value;
            AnalyticsStandIn.Receive("Facebook", logEvent, values);
        }

        public static void LogPurchase(float logPurchase, string currency = null,
            Dictionary<string, object> parameters = null)
        {
            if (!IsInitialized)
            {
                AnalyticsStandIn.Drop("Facebook", "purchase");
                return;
            }
            var values = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
            values["_purchaseAmount"] = logPurchase;
            values["_currency"] = currency;
            AnalyticsStandIn.Receive("Facebook", "purchase", values);
        }
    }
}

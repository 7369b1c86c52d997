// Stand-in for the VK Unity plug-in (com.playGenesis.VkUnityPlugin): nobody is logged in and a login is denied unless a test allowed it (SdkStub.VkStandIn); API calls answer on a later frame, with an error.
using System;
using System.Collections.Generic;
using EngineStub;
using Newtonsoft.Json;
using SdkStub;

namespace com.playGenesis.VkUnityPlugin
{
    public class VKError
    {
        public int error_code;
        public string error_msg;
        /// <summary>The whole error answer as JSON.</summary>
        public string fullJson;
    }

    public class VKToken
    {
        public string access_token;
        public string user_id;
    }

    /// <summary>One API call: the method with its query in url; the answer arrives in response (JSON) or error.</summary>
    public class VKRequest
    {
        public string url;
        public Action<VKRequest> CallBackFunction;
        /// <summary>How many times a failed call is retried; the stand-in has no network failures to retry.</summary>
        public int attempt;
        public VKError error;
        public string response;
    }

    public class VKList<T>
    {
        public List<T> items;
    }

    public class VkApi
    {
        private static VkApi s_instance;

        static VkApi()
        {
            World.Resetting += () => s_instance = null;
        }

        private VkApi() { }

        /// <summary>The plug-in's one instance.</summary>
        public static VkApi VkApiInstance => s_instance ?? (s_instance = new VkApi());

        /// <summary>The logged-in user's token; null while nobody is logged in.</summary>
        public static VKToken CurrentToken { get; private set; }

        public bool IsUserLoggedIn => CurrentToken != null;

        public event Action LoggedIn;
        public event Action<VKError> AccessDenied;

        /// <summary>Answers on a later frame with LoggedIn when a test allowed the login, AccessDenied otherwise.</summary>
        public void Login()
        {
            var userId = VkStandIn.TakeAllowedUser();
            SdkFrames.Later(() =>
            {
                if (userId != null)
                {
                    CurrentToken = new VKToken { access_token = "vk-token-" + userId, user_id = userId };
                    LoggedIn?.Invoke();
                }
                else
                {
                    AccessDenied?.Invoke(VkStandIn.Error(5, "User authorization failed: no VK account"));
                }
            });
        }

        public void Logout()
        {
            CurrentToken = null;
        }

        /// <summary>
        /// Answers on a later frame: an authorization error when nobody is logged in, an error otherwise.
        /// </summary>
        public void Call(VKRequest request)
        {
            var method = request.url.Split('?')[0];
            SdkFrames.Later(() =>
            {
                if (!IsUserLoggedIn)
                    request.error = VkStandIn.Error(5, "User authorization failed: no access_token passed.");
                else
                    request.error = VkStandIn.Error(1, "Unknown error occurred: the stand-in has no answer for " + method);
                UnityEngine.Debug.Log("[VK] " + request.url + (request.error != null ? " -> error " + request.error.error_code : ""));
                request.CallBackFunction?.Invoke(request);
            });
        }
    }
}

namespace SdkStub
{
    /// <summary>Test hooks for the VK stand-in.</summary>
    public static class VkStandIn
    {
        private static string s_allowedUserId;

        static VkStandIn()
        {
            World.Resetting += () =>
            {
                s_allowedUserId = null;
            };
        }

        /// <summary>Test hook: the next login succeeds as <paramref name="userId"/>.</summary>
        public static void AllowLogin(string userId)
        {
            s_allowedUserId = userId ?? throw new ArgumentNullException(nameof(userId));
        }

        internal static string TakeAllowedUser()
        {
            var userId = s_allowedUserId;
            s_allowedUserId = null;
            return userId;
        }

        internal static com.playGenesis.VkUnityPlugin.VKError Error(int code, string message) =>
            new com.playGenesis.VkUnityPlugin.VKError
            {
                error_code = code,
                error_msg = message,
                fullJson = JsonConvert.SerializeObject(new { error = new { error_code = code, error_msg = message } })
            };
    }
}

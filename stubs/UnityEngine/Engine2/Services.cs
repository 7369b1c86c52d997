// Stand-in for the Unity engine's device and platform services: SystemInfo, RemoteSettings and Social (no one signed in unless a test allows it).
using System;
using System.IO;
using EngineStub;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class SystemInfo
    {
        private static string s_deviceId;

        static SystemInfo()
        {
            World.Resetting += () => s_deviceId = null;
        }

        /// <summary>A GUID made once per data folder and kept there, so the device stays the same across restarts of the host.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_deviceId != null) return s_deviceId;
                if (World.DataFolder == null) return s_deviceId = Guid.NewGuid().ToString("N");
                var file = Path.Combine(World.DataFolder, "DeviceUniqueIdentifier.txt");
                if (File.Exists(file)) s_deviceId = File.ReadAllText(file).Trim();
                if (string.IsNullOrEmpty(s_deviceId))
                {
                    s_deviceId = Guid.NewGuid().ToString("N");
                    File.WriteAllText(file, s_deviceId);
                }
                return s_deviceId;
            }
        }

    }

    /// <summary>
    /// Remote settings: Updated fires only when the host or a test raises it (<see cref="EngineStub.RemoteConfig"/>).
    /// </summary>
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();

        public static event UpdatedEventHandler Updated;

        internal static void RaiseUpdated() => Updated?.Invoke();
    }

    /// <summary>
    /// The platform's games service (Google Play Games on Android, Game Center on iOS): nobody is signed in, and a
    /// sign-in fails unless a test allows it (<see cref="EngineStub.SocialAccount"/>). Answers come on a later frame.
    /// </summary>
    public static class Social
    {
        private static readonly LocalUser s_localUser = new LocalUser();

        public static ILocalUser localUser => s_localUser;

        /// <summary>The score is accepted only while signed in.</summary>
        public static void ReportScore(long score, string board, Action<bool> callback)
        {
            SdkStub.SdkFrames.Later(() =>
            {
                var accepted = s_localUser.authenticated;
                if (accepted) Debug.Log($"[GamesService] score {score} on {board}");
                callback?.Invoke(accepted);
            });
        }

        private sealed class LocalUser : ILocalUser
        {
            public string userName => "";
            public string id => SocialAccount.UserId ?? "0";
            public bool authenticated => SocialAccount.UserId != null;

            /// <summary>True when already signed in or when a test allowed it, false otherwise.</summary>
            public void Authenticate(Action<bool> callback)
            {
                var userId = SocialAccount.TakeLogin();
                SdkStub.SdkFrames.Later(() =>
                {
                    SocialAccount.UserId = userId;
                    callback?.Invoke(userId != null);
                });
            }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace EngineStub
{
    /// <summary>The account behind Social.localUser: a test's call lets the next sign-in succeed; SignOut is the platform plug-in's.</summary>
    public static class SocialAccount
    {
        private static string s_allowed;

        static SocialAccount()
        {
            World.Resetting += () => UserId = s_allowed = null;
        }

        internal static string UserId { get; set; }

        /// <summary>Test hook: the next sign-in succeeds as <paramref name="userId"/>.</summary>
        public static void AllowLogin(string userId) => s_allowed = userId;

        public static void SignOut() => UserId = null;

        internal static string TakeLogin()
        {
            var userId = UserId ?? s_allowed;
            s_allowed = null;
            return userId;
        }
    }

    /// <summary>Test hook for RemoteSettings.</summary>
    public static class RemoteConfig
    {
        /// <summary>Raises RemoteSettings.Updated now, as a fetch from the server would.</summary>
        public static void RaiseUpdated() => World.Guard(UnityEngine.RemoteSettings.RaiseUpdated);
    }
}

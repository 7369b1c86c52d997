// Stand-in for the platform's games service (Google Play Games on Android, Game Center on iOS): nobody is signed in; a login fails unless a test allows it.
using System;
using System.Collections.Generic;
using EngineStub;

namespace SdkStub
{
    /// <summary>
    /// The player's games-service account. Sign-in and score reports answer on a later frame. A sign-in fails unless a
    /// test has called <see cref="AllowLogin"/> first; scores are accepted only while signed in.
    /// </summary>
    public static class GamesServiceStandIn
    {
        private static readonly List<(int frame, Action action)> s_pending = new List<(int, Action)>();
        private static string s_allowedUserId;

        static GamesServiceStandIn()
        {
            World.Ticking += RunPending;
            World.Resetting += () =>
            {
                s_pending.Clear();
                s_allowedUserId = null;
                UserId = null;
            };
        }

        /// <summary>The signed-in player's id; null while nobody is signed in.</summary>
        public static string UserId { get; private set; }

        public static bool IsAuthenticated => UserId != null;

        /// <summary>Test hook: the next sign-in succeeds as <paramref name="userId"/>.</summary>
        public static void AllowLogin(string userId)
        {
            s_allowedUserId = userId ?? throw new ArgumentNullException(nameof(userId));
        }

        /// <summary>
        /// Signs in: true on a later frame when already signed in or when a test allowed it, false otherwise.
        /// </summary>
        public static void Authenticate(Action<bool> callback)
        {
            var userId = UserId ?? s_allowedUserId;
            s_allowedUserId = null;
            Later(() =>
            {
                if (userId != null) UserId = userId;
                callback?.Invoke(userId != null);
            });
        }

        public static void SignOut()
        {
            UserId = null;
        }

        /// <summary>Accepts the score on a later frame while signed in; otherwise the callback gets false.</summary>
        public static void ReportScore(string leaderboardId, long score, Action<bool> callback)
        {
            Later(() =>
            {
                var accepted = IsAuthenticated;
                if (accepted) UnityEngine.Debug.Log($"[GamesService] score {score} on {leaderboardId}");
                callback?.Invoke(accepted);
            });
        }

        /// <summary>Runs the action on the frame loop, no earlier than the next frame.</summary>
        private static void Later(Action action)
        {
            s_pending.Add((World.FrameCount, action));
        }

        private static void RunPending()
        {
            foreach (var item in s_pending.ToArray())
            {
                if (item.frame >= World.FrameCount) continue;
                s_pending.Remove(item);
                World.Guard(item.action);
            }
        }
    }
}

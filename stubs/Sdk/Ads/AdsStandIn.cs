// Stand-in control for the ad networks (Fyber, Chartboost, Unity Ads): no network has an ad to show unless a test turns its fill on.
using System;
using System.Collections.Generic;
using EngineStub;

namespace SdkStub
{
    public enum AdNetwork
    {
        Fyber,
        Chartboost,
        UnityAds
    }

    /// <summary>
    /// The ad inventory the stand-in networks see. Without fill every request answers "no ad". A shown ad is watched
    /// to the end unless a test says the viewer closes it early.
    /// </summary>
    public static class AdsStandIn
    {
        private static readonly HashSet<AdNetwork> s_fill = new HashSet<AdNetwork>();
        private static readonly List<string> s_shown = new List<string>();

        static AdsStandIn()
        {
            World.Resetting += () =>
            {
                s_fill.Clear();
                s_shown.Clear();
                WatchToEnd = true;
            };
        }

        /// <summary>Test hook: whether the viewer watches the ads shown from now on to the end (true) or closes them early.</summary>
        public static bool WatchToEnd { get; set; } = true;

        /// <summary>The ads shown so far, as "network format", in order.</summary>
        public static IReadOnlyList<string> Shown => s_shown;

        /// <summary>Test hook: the network has ads to show from now on (true) or none (false).</summary>
        public static void SetFill(AdNetwork network, bool fill)
        {
            if (fill) s_fill.Add(network);
            else s_fill.Remove(network);
        }

        public static bool HasFill(AdNetwork network) => s_fill.Contains(network);

        internal static void RecordShown(AdNetwork network, string format)
        {
            var entry = network + " " + format;
            s_shown.Add(entry);
            UnityEngine.Debug.Log("[Ads] showing " + entry + (WatchToEnd ? "" : " (closed early)"));
        }
    }
}

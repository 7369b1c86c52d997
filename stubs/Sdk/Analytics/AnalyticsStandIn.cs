// Stand-in record for the analytics SDKs (Amplitude, AppsFlyer, Tune, Facebook app events): every event they receive is logged and kept here.
using System.Collections.Generic;
using System.Linq;
using EngineStub;

namespace SdkStub
{
    public class AnalyticsEvent
    {
        internal AnalyticsEvent(string sdk, string name, IDictionary<string, object> parameters)
        {
            Sdk = sdk;
            Name = name;
            Parameters = parameters == null
                ? new Dictionary<string, object>()
                : new Dictionary<string, object>(parameters);
        }

        /// <summary>"Amplitude", "AppsFlyer", "Tune" or "Facebook".</summary>
        public string Sdk { get; }
        public string Name { get; }
        public IReadOnlyDictionary<string, object> Parameters { get; }

        public override string ToString() =>
            "[" + Sdk + "] " + Name + " {" + string.Join(", ", Parameters.Select(p => p.Key + "=" + p.Value)) + "}";
    }

    public static class AnalyticsStandIn
    {
        private static readonly List<AnalyticsEvent> s_events = new List<AnalyticsEvent>();

        static AnalyticsStandIn()
        {
            World.Resetting += () => s_events.Clear();
        }

        /// <summary>The events received so far, in order.</summary>
        public static IReadOnlyList<AnalyticsEvent> Events => s_events;

        internal static void Receive(string sdk, string name, IDictionary<string, object> parameters)
        {
            var e = new AnalyticsEvent(sdk, name, parameters);
            s_events.Add(e);
            UnityEngine.Debug.Log(e.ToString());
        }

        /// <summary>An SDK used before its init drops the event, as the real SDKs do.</summary>
        internal static void Drop(string sdk, string name)
        {
            UnityEngine.Debug.LogWarning("[" + sdk + "] not initialized, dropped " + name);
        }
    }
}

// Stand-in for the Tune (MAT) attribution SDK (TuneSDK): logs each measured session after Init (SdkStub.AnalyticsStandIn).
using System.Collections.Generic;
using EngineStub;
using SdkStub;

namespace TuneSDK
{
    public static class Tune
    {
        private static string s_advertiserId;
        private static bool s_initialized;
        private static bool s_automateIap;
        private static bool s_debugMode;

        static Tune()
        {
            World.Resetting += () =>
            {
                s_advertiserId = null;
                s_initialized = s_automateIap = s_debugMode = false;
            };
        }

        public static void Init(string advertiserId, string conversionKey)
        {
            // This stub ignores the conversion key, whereas Tune needs it, with the advertiser ID,
            // to send measurements.
            s_advertiserId = advertiserId;
            s_initialized = true;
        }

        public static void AutomateIapEventMeasurement(bool automate)
        {
            s_automateIap = automate;
        }

        public static void SetDebugMode(bool debugMode)
        {
            s_debugMode = debugMode;
        }

        public static void MeasureSession()
        {
            if (!s_initialized)
            {
                AnalyticsStandIn.Drop("Tune", "session");
                return;
            }
            AnalyticsStandIn.Receive("Tune", "session", new Dictionary<string, object>
            {
                { "advertiserId", s_advertiserId }, { "automateIap", s_automateIap }, { "debug", s_debugMode }
            });
        }
    }
}

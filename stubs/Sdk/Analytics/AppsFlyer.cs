// Stand-in for the AppsFlyer SDK: logs the rich events it receives after init (SdkStub.AnalyticsStandIn).
using System.Collections.Generic;
using System.Linq;
using EngineStub;
using SdkStub;

public static class AppsFlyer
{
    private static string s_devKey;
    private static string s_appId;

    static AppsFlyer()
    {
        World.Resetting += () => s_devKey = s_appId = null;
    }

    public static void init(string devKey)
    {
        s_devKey = devKey;
    }

    public static void setAppID(string appId)
    {
        // This stub never reads the app ID, whereas AppsFlyer uses it as the iOS app ID.
        s_appId = appId;
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        if (s_devKey == null)
        {
            AnalyticsStandIn.Drop("AppsFlyer", eventName);
            return;
        }
        AnalyticsStandIn.Receive("AppsFlyer", eventName,
            eventValues?.ToDictionary(p => p.Key, p => (object)p.Value));
    }
}

/*
 * Reports granted events to AppsFlyer as rich events, named through TrackPermissions. The mask bit
 * is stored in MyAwake, and Init starts the SDK.
 */
using UnityEngine;
using System.Collections.Generic;

public class AppsFlyerTracker : BaseTracker
{
    [SerializeField]
    private string AppsFlyerKey;
    [SerializeField]
    private string AppID;

    protected override void MyAwake()
    {
        base.MyAwake();
        SetMask((int)TrackerMasks.AppsFlyer);
    }

    public override void Init()
    {
        AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
        AppsFlyer.setAppID("YOUR_APP_ID");
        Debug.Log("Init_AppsFlyerTracker");
    }

    public override void SendEvent(TrackEventName eventId, Dictionary<string, TrackValue> attributes)
    {
        if (Granted(eventId))
        {
            var attr = new Dictionary<string, string>();
            // The only parameter is the enum name mapped to "1". For example, TE_BuyCelestium
            // becomes {"TE_BuyCelestium": "1"}, and the attributes argument plays no part.
            attr.Add(eventId.ToString(), "1");
            AppsFlyer.trackRichEvent(BehaviourSingleton<TrackPermissions>.Instance.GetTrackEventName(eventId), attr);
        }
    }
}

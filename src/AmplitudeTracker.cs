/*
 * Sends game events to Amplitude when the event's permission entry carries the Amplitude bit. Init
 * must run first: it picks the key by build type and fetches Amplitude.Instance, and SendEvent
 * ignores events while that instance is null. A CelestiumPack attribute is logged as revenue
 * during parameter conversion instead of being sent as a parameter.
 */
using UnityEngine;
using System.Collections.Generic;

public class AmplitudeTracker : BaseTracker
{
    [SerializeField]
    private string AppStoreKey;
    [SerializeField]
    private string GooglePlayKey;
    [SerializeField]
    private string DebugKey;

    private string actualKey;

    private Amplitude amplitude = null;

    protected override void MyAwake()
    {
        base.MyAwake();
        SetMask((int)TrackerMasks.Amplitude);
    }

    public override void Init()
    {
        // Debug builds use the debug key, and every other build uses the Google Play key.
        if (Debug.isDebugBuild) {
            actualKey = DebugKey;
        } else {
            actualKey = GooglePlayKey;
        }

        amplitude = Amplitude.Instance;
        // If no instance exists, amplitude stays null and every later event is skipped.
        if (amplitude != null)
        {
            amplitude.logging = true;
            amplitude.init(actualKey);
        }
    }

    protected override bool CustomProcessing(string attr_name, TrackValue attr_val)
    {
        bool result = false;
        // Returning true leaves this attribute out of the event's parameters. The SKU is logged as
        // one unit of revenue at its configured price, or at 0 when the SKU has no price entry.
        if (attr_name == "CelestiumPack")
        {
            var sku = attr_val.ToString();
            float price = GetPriceBySKU(sku);
            amplitude.logRevenue(attr_val.ToString(), 1, price);
            result = true;
        }
        return result;
    }

    public override void SendEvent(TrackEventName eventId, Dictionary<string, TrackValue> attributes)
    {
        if (Granted(eventId) && amplitude != null)
        {
            base.SendEvent(eventId, attributes);

            // ConvertArray runs CustomProcessing for each attribute, so any revenue is logged
            // before the event itself.
            var convertedParams = ConvertArray(eventId, attributes);
            amplitude.logEvent(BehaviourSingleton<TrackPermissions>.Instance.GetTrackEventName(eventId), convertedParams);
        }
    }
}

/*
 * Sends granted events to Facebook app events once the server manager has started Facebook. Update
 * triggers that start on the first frame ServerManager exists, and until then SendEvent drops
 * events. Parameters are converted, Credits and Celestium are rounded up, and TE_BuyCelestium is
 * logged as a USD purchase and also reported to AppsFlyer as shop_buy.
 */
using UnityEngine;
using System.Collections.Generic;

public class FBTracker : BaseTracker {

    protected override void MyAwake()
    {
        base.MyAwake();
        SetMask((int)TrackerMasks.FB);
    }

    public override void Init() {
        initialized = false;
    }

    bool initialized = false;

    /// <summary>
    /// Polls every frame because ServerManager may not exist yet. The flag makes FBLightInit run
    /// once, and Init clears the flag so the next frame runs it again.
    /// </summary>
    void Update()
    {
        if (!initialized && ServerManager.Instance != null)
        {
            initialized = true;
            ServerManager.Instance.FBLightInit();
        }
    }

    /// <summary>
    /// Returning false keeps every attribute, CelestiumPack included, which the purchase branch
    /// below reads.
    /// </summary>
    protected override bool CustomProcessing(string attr_name, TrackValue attr_val)
    {
        return false;
    }

    public override void SendEvent(TrackEventName eventId, Dictionary<string, TrackValue> attributes)
    {
        if (Granted(eventId) && initialized)
        {
            base.SendEvent(eventId, attributes);

            var convertedParams = ConvertArray(eventId, attributes);

            // The cast unboxes, so the value must be a boxed int, as an eInt attribute gives.
            // Credits 12345 becomes 13000, and Celestium 47 becomes 50.
            if (convertedParams.ContainsKey("Credits"))
            {
                convertedParams["Credits"] = RoundTo((int)(convertedParams["Credits"]), 1000);
            }

            if (convertedParams.ContainsKey("Celestium"))
            {
                convertedParams["Celestium"] = RoundTo((int)(convertedParams["Celestium"]), 10);
            }

            // An exception from these SDK calls is caught and only logged as a warning.
            try
            {
                if (eventId == TrackEventName.TE_BuyCelestium)
                {
                    // apparently event has happenned => get price and log purchase
                    float price = 0;

                    // Without a CelestiumPack string the price stays 0, and that price is also
                    // added to the parameters as usd_price.
                    if (convertedParams.ContainsKey("CelestiumPack"))
                    {
                        price = GetPriceBySKU(convertedParams["CelestiumPack"] as string);
                    }
                    convertedParams["usd_price"] = price;

                    // Both purchase reports need Facebook initialized; otherwise nothing is logged
                    // for this purchase.
                    if (Facebook.Unity.FB.IsInitialized)
                    {
                        Facebook.Unity.FB.LogPurchase(price, "USD", convertedParams);

                        Dictionary<string, string> eventValue = new Dictionary<string, string>();
                        eventValue.Add("af_currency", "USD");

                        eventValue.Add("af_revenue", price.ToString());
                        AppsFlyer.trackRichEvent("shop_buy", eventValue);
                    }
                }
                else
                {
                    if (Facebook.Unity.FB.IsInitialized)
                    {
                        Facebook.Unity.FB.LogAppEvent(BehaviourSingleton<TrackPermissions>.Instance.GetTrackEventName(eventId), null, convertedParams);
                    }
                }
            }
            catch
            {
                Debug.LogWarning("FBTracker:SendEvent error when call facebookSDK");
            }
        }
    }
}

/*
 * Shared base for the analytics trackers. Unity's Awake calls the MyAwake hook, where each
 * subclass stores its TrackerMasks bit. Granted then tests that bit against the event's permission
 * entry, so a tracker whose mask is never set is granted nothing. Subclasses override Init and
 * SendEvent, turn typed attributes into plain objects with ConvertArray, and can claim single
 * attributes through CustomProcessing.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Each value is a single bit, so one tracker_mask can enable several trackers: 5 enables FB and
/// Amplitude.
/// </summary>
public enum TrackerMasks
{
    AppsFlyer = 8,
    FB = 4,
    MAT = 2,
    Amplitude = 1
}

public class BaseTracker : MonoBehaviour {

	void Awake() {
		MyAwake();
	}

    protected virtual void MyAwake() { }

    protected void SetMask(int mask)
    {
        myMask = mask;
    }

    public virtual void Init() {
    }

    public virtual void SendEvent(TrackEventName eventId, Dictionary<string, TrackValue> attributes) {
    }

    protected virtual bool CustomProcessing(string attr_name, TrackValue attr_val)
    {
        return false;
    }

    protected virtual Dictionary<string, object> ConvertArray(TrackEventName eventId, Dictionary<string, TrackValue> attributes)
    {
        var convertedParams = new Dictionary<string, object>();

        foreach (var attr in attributes) {
            // An attribute claimed by CustomProcessing is left out, and so is one whose type
            // matches none of the four cases.
            if (!CustomProcessing(attr.Key, attr.Value))
            {
                switch (attr.Value.GetType())
                {
                    case TrackValue.HETVType.eBool:
                        convertedParams.Add(attr.Key, attr.Value.GetBValue());
                        break;

                    case TrackValue.HETVType.eFloat:
                        convertedParams.Add(attr.Key, attr.Value.GetFValue());
                        break;

                    case TrackValue.HETVType.eInt:
                        convertedParams.Add(attr.Key, attr.Value.GetIValue());
                        break;

                    case TrackValue.HETVType.eString:
                        convertedParams.Add(attr.Key, attr.Value.GetSValue());
                        break;
                }
            }
        }
        return convertedParams;
    }

    protected float GetPriceBySKU(string sku)
    {
        // Returns the price of the last matching entry, or 0 when no entry has this SKU.
        float price = 0;
        foreach (var iap_price in Data.CustomScriptableObject<Settings>.Instance.iap_prices)
        {
            if (iap_price.Key == sku)
            {
                price = iap_price.Value;
            }
        }
        return price;
    }

    /// <summary>
    /// Rounds up to a multiple of base_value: 1234 with 1000 gives 2000, and 3000 stays 3000.
    /// Integer division truncates toward zero, so -1234 gives -1000, and a base_value of 0 throws.
    /// </summary>
    protected int RoundTo(int value, int base_value)
    {
        int tmp = value / base_value;
        if (tmp * base_value < value)
        {
            ++tmp;
        }
        return tmp * base_value;
    }

    private int myMask = 0;

    protected bool Granted(TrackEventName eventId)
    {
        // The last permission entry with this event id decides. With no TrackPermissions or no
        // matching entry, the event is refused. For example, myMask 4 against tracker_mask 12
        // gives 12 & 4 = 4, so the event is granted.
        var granted = false;
        if (TrackPermissions.Instance != null)
        {
            foreach (var permission in TrackPermissions.Instance.permissions)
            {
                if (permission.nameId == eventId)
                {
                    granted = (permission.tracker_mask & myMask) != 0;
                }
            }
        }
        return granted;
    }
}

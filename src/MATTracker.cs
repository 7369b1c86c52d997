/*
 * Starts Tune in Awake, with automatic IAP measurement off and a session measured, then stores the
 * MAT bit. Init starts Tune again and sets debug mode by build type. SendEvent isn't overridden,
 * so the base's empty version runs.
 */
using UnityEngine;
using TuneSDK;

public class MATTracker : BaseTracker {

    [SerializeField]
    private string advertiserId;
    [SerializeField]
    private string conversionKey;

    protected override void MyAwake()
    {
        Tune.Init(advertiserId, conversionKey);
        Tune.AutomateIapEventMeasurement(false);
        Tune.MeasureSession();
        base.MyAwake();
        SetMask((int)TrackerMasks.MAT);
    }

    public override void Init()
    {
        Tune.Init(advertiserId, conversionKey);
        Tune.SetDebugMode(Debug.isDebugBuild);
    }

}

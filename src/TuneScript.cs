/*
 * Starts TuneSDK in Awake with automatic purchase measurement, and measures a session at start and
 * on each resume.
 */
using UnityEngine;

public class TuneScript : MonoBehaviour {

	void Awake()	{
		TuneSDK.Tune.Init("YOUR_TUNE_ADVERTISER_ID", "YOUR_TUNE_CONVERSION_KEY");

		DebugWrapper.Log("TuneInitAwake");
		TuneSDK.Tune.AutomateIapEventMeasurement(true);
		TuneSDK.Tune.MeasureSession();
	}

	void OnApplicationPause( bool pauseStatus ) {
		if (pauseStatus == false)
		{
			TuneSDK.Tune.MeasureSession();
		}
	}
}

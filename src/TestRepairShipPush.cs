/*
 * Sends a TimersLoadedEvent holding one timer, keyed 11, set to the inspector value timer.
 */
using UnityEngine;
using System.Collections.Generic;
using FyberPlugin;

public class TestRepairShipPush : MonoBehaviour {

    [SerializeField]
    private float timer;

    public void SendEvent()
    {
        EventManager.Send<TimersLoadedEvent> (new TimersLoadedEvent () {
			Timers = new Dictionary<int, float>() { { 11, timer } }
		});
    }

}

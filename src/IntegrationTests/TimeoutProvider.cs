/*
 * Runs per-step timeouts on a lazily created, scene-persistent object: AddTimeout starts a
 * coroutine that waits scaled or real time and then calls back, and RemoveTimeout cancels it. Each
 * TestStep may hold one pending timeout at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IntegrationTests.Steps;
using UnityEngine;

namespace IntegrationTests
{
    public class TimeoutProvider : MonoBehaviour
    {
        private readonly IDictionary<TestStep, Coroutine> _timeouts =
            new Dictionary<TestStep, Coroutine>();

        private static TimeoutProvider _instance = null;

        public static TimeoutProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject(nameof(TimeoutProvider));
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<TimeoutProvider>();
                }
                
                return _instance;
            }
        }

        public void AddTimeout(TestStep requester, float time, Action callback, bool realtime = false)
        {
            if (_timeouts.ContainsKey(requester))
            {
                // A second timeout for the same step is rejected rather than replacing the first;
                // call RemoveTimeout before registering again.
                throw new ArgumentException("Timeout for this requester already registered!");
            }

            _timeouts[requester] = StartCoroutine(TimeoutCoroutine(requester, time, callback, realtime));
        }
        
        public void RemoveTimeout(TestStep requester)
        {
            if (_timeouts.ContainsKey(requester))
            {
                var coroutine = _timeouts[requester];
                if (coroutine != null)
                {
                    StopCoroutine(coroutine);
                }

                _timeouts.Remove(requester);
            }
        }

        private IEnumerator TimeoutCoroutine(TestStep requester, float time, Action callback, bool realtime = false)
        {
            if (realtime)
            {
                yield return new WaitForSecondsRealtime(time);
            }
            else
            {
                yield return new WaitForSeconds(time);
            }

            // The entry is removed before the callback so the callback may register a new timeout
            // for the same step without the duplicate check throwing.
            _timeouts.Remove(requester);

            callback?.Invoke();
        }
    }
}

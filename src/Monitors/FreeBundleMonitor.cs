/*
 * Tracks the cooldown on the free bundle and broadcasts FreeBundleAvailableEvent. The bundle stays
 * locked while server time is before the last gained time plus the configured cooldown. While
 * locked, a real-time coroutine waits out the remaining time and then sends the unlock. Taking a
 * free bundle locks it again and restarts the timer.
 */
using System.Collections;
using Events;
using UnityEngine;

namespace Monitors
{
    public class FreeBundleMonitor : MonoBehaviour
    {
        private IEnumerator _freeBundleCoroutine;

        /// <summary>
        /// Example: last gained at 1000 with a cooldown of 3600 means locked while ServerTime &lt;
        /// 4600.
        /// </summary>
        public static bool FreeBundleLocked => Data.PlayerData.Instance.ServerTime <
                                               Data.PlayerData.Instance.TimeOfLastGainedFreeBundle +
                                               Settings.Instance.FreeBundleCooldown;

        private void Awake()
        {
            EventManager.Attach<FreeBundleTakenEvent>(OnFreeBundleTaken);
            SetFreeBundleLocked(FreeBundleLocked);
        }

        private void OnDestroy()
        {
            EventManager.Detach<FreeBundleTakenEvent>(OnFreeBundleTaken);
        }

        private void OnFreeBundleTaken(FreeBundleTakenEvent freeBundleTakenEvent)
        {
            SetFreeBundleLocked(true);
        }

        private void SetFreeBundleLocked(bool locked)
        {
            if (!locked)
            {
                EventManager.Send(new FreeBundleAvailableEvent(true));
            }
            else
            {
                // Stopping the old coroutine keeps at most one unlock timer alive when a bundle is
                // taken before the previous timer ends.
                if (_freeBundleCoroutine != null)
                {
                    StopCoroutine(_freeBundleCoroutine);
                }
                // Remaining seconds, e.g. 4600 − 4000 = 600.
                var delay = Data.PlayerData.Instance.TimeOfLastGainedFreeBundle + Settings.Instance.FreeBundleCooldown -
                            Data.PlayerData.Instance.ServerTime;
                _freeBundleCoroutine = FreeBundleDelayCoroutine(delay);
                StartCoroutine(_freeBundleCoroutine);
                EventManager.Send(new FreeBundleAvailableEvent(false));
            }
        }
        
        private IEnumerator FreeBundleDelayCoroutine(long delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            SetFreeBundleLocked(false);
        }
    }
}

/*
 * Tracks whether the friends reward can be claimed and broadcasts FriendsClaimAvailableEvent. A
 * claim is locked until the claim interval has passed since the last friends reward, or while the
 * player level is below the configured claim level. Locking starts a real-time timer to the end of
 * the interval. Claiming a reward locks it again.
 */
using System.Collections;
using Events;
using UnityEngine;

namespace Monitors
{
    public class FriendsClaimMonitor : MonoBehaviour
    {
        private IEnumerator _claimCoroutine;

        /// <summary>
        /// || binds looser than &lt; and +, so this reads as (time check) || ClaimLockedByLevel.
        /// </summary>
        public static bool ClaimLocked => Data.PlayerData.Instance.ServerTime <
                                               Data.PlayerData.Instance.TimeOfLastGainedRewardForFriends +
                                               Settings.Instance.ClaimInterval || ClaimLockedByLevel;
        
        public static bool ClaimLockedByLevel => Settings.Instance.ClaimAvailableLevel > Data.PlayerData.Instance.PlayerLevel;

        private void Awake()
        {
            EventManager.Attach<ClaimRewardsFriends>(OnRewardClaimed);
            // When locked by level, the timer still runs to the claim interval's end, and the claim
            // opens then only if the level allows it.
            SetClaimLocked(ClaimLocked);
        }

        private void OnDestroy()
        {
            EventManager.Detach<ClaimRewardsFriends>(OnRewardClaimed);
        }

        private void OnRewardClaimed(ClaimRewardsFriends claimRewardsFriends)
        {
            SetClaimLocked(true);
        }

        private void SetClaimLocked(bool locked)
        {
            if (!locked)
            {
                EventManager.Send(new FriendsClaimAvailableEvent(true));
            }
            else
            {
                if (_claimCoroutine != null)
                {
                    StopCoroutine(_claimCoroutine);
                }
                // When only the level locks the claim, the interval has already passed, so this
                // delay is zero or negative and the wait ends almost at once.
                var delay = Data.PlayerData.Instance.TimeOfLastGainedRewardForFriends + Settings.Instance.ClaimInterval -
                            Data.PlayerData.Instance.ServerTime;
                _claimCoroutine = ClaimDelayCoroutine(delay);
                StartCoroutine(_claimCoroutine);
                EventManager.Send(new FriendsClaimAvailableEvent(false));
            }
        }
        
        private IEnumerator ClaimDelayCoroutine(long delay)
        {
            yield return new WaitForSecondsRealtime(delay);
            // If the level still blocks the claim, this class sends no unlock. It does not watch
            // level changes, so a level-up alone does not trigger a recheck here.
            if (!ClaimLockedByLevel) SetClaimLocked(false);
        }
    }
}
